using OEMToolsCore.Exceptions;
using System.ComponentModel;

namespace OEMToolsCore.Extensions;

/// <summary>
///     Enum extension methods.
/// </summary>
public static class EnumExtensionMethods
{
    #region Public Methods

    /// <summary>
    ///     Get the generic enum description.
    /// </summary>
    /// <param name="GenericEnum">Generic enum.</param>
    /// <returns>The enum description.</returns>
    public static string? GetDescription(this Enum GenericEnum)
    {
        var genericEnumType = GenericEnum.GetType();
        // A flags combination or undefined value has no matching member, so the code falls through
        // to ToString.
        var memberInfo = genericEnumType.GetMember(GenericEnum.ToString());

        if (memberInfo is { Length: > 0 })
        {
            var attribs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attribs is not null && attribs.Count() > 0)
            {
                return ((DescriptionAttribute)attribs.ElementAt(0)).Description;
            }
        }

        // When no DescriptionAttribute is present, the member name is returned.
        return GenericEnum.ToString();
    }

    /// <summary>
    ///     Get enum value from decriptiom attribute.
    /// </summary>
    /// <typeparam name="T">Generic type that refers to an enum.</typeparam>
    /// <param name="description">Enum value description.</param>
    /// <returns></returns>
    public static T GetValueFromDescription<T>(this string description) where T : Enum
    {
        // GetFields also returns the instance field value__, which has no attribute and matches
        // only the description "value__".
        var fieldInfos = typeof(T).GetFields();

        foreach (var fieldInfo in fieldInfos)
        {
            var attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (attribute is not null)
            {
                // The comparison is exact and case-sensitive. A field that has a description is
                // never matched by its name.
                if (attribute.Description == description)
                {
                    return (T)fieldInfo.GetValue(null)!;
                }
            }
            else
            {
                // It covers a situation where an enum element is without an "DescriptionAttribute".
                if (fieldInfo.Name == description)
                {
                    return (T)fieldInfo.GetValue(null)!;
                }
            }
        }

        // Thrown when no field matches, rather than returning a default value.
        throw new EnumDescriptionReadException(description);
    }

    #endregion
}
