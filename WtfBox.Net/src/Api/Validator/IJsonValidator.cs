/*
 * Contract for checking an object that has already been deserialized; the configuration loader
 * discards any object it rejects.
 */
namespace Wtf.Net.Api.Validator
{
    public interface IJsonValidator<in TJsonObjectType> where TJsonObjectType : class
    {
        bool IsValidJson(TJsonObjectType jsonObject);
    }
}
