using System;
using System.Linq;
using System.Reflection;

namespace Wtf.Net.Api.Validator
{
    /// <summary>
    /// Treats a deserialized object as valid when at least one of its public properties that can
    /// hold null is non-null.
    /// </summary>
    public class JsonValidator<TJsonObjectType> : IJsonValidator<TJsonObjectType> where TJsonObjectType : class
    {
        public static IJsonValidator<TJsonObjectType> CreateNew() => new JsonValidator<TJsonObjectType>();

        internal JsonValidator()
        {
        }

        public bool IsValidJson(TJsonObjectType jsonObject)
        {
            // Deserializing empty or "null" JSON gives null, which is reported as invalid.
            if (jsonObject is null) return false;

            var properties = jsonObject.GetType().GetProperties().Where(p => !p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null);
            var hasAnyNestedObject = properties.Any(p => p.GetValue(jsonObject) != null);
            return hasAnyNestedObject;
        }
    }
}
