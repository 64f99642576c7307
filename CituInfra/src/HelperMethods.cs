/*
 * Sets a named property on any value through reflection and returns the result. This lets a
 * property of a struct be changed, which would otherwise need direct field access.
 */
using System;
using System.Reflection;

namespace CituInfra
{
	public static class HelperMethods
	{
		public static T SetStructPropertyValue<T>(this T targetStruct, string propertyName, object value) 
		{
			var property = targetStruct?.GetType().GetProperty(propertyName);
			// A struct is boxed once here, so the reflected set lands on this box, which is then
			// cast back and returned. A null target throws, and an unknown property name leaves
			// the value unchanged.
			object targetStructValue = targetStruct ?? throw new ArgumentNullException(nameof(targetStruct));
			if (property != null)
			{
				property.SetValue(targetStructValue, Convert.ChangeType(value, property.PropertyType), null);
			}

			return (T)targetStructValue;
		}
	}
}
