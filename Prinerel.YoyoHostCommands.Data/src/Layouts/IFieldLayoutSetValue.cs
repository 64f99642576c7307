#nullable enable
using HostCommandUiTypes.Api.Layouts;

namespace Prinerel.YoyoHostCommands.Data.Layouts
{
    /// <summary>
    /// Interface which simply overrides <see cref="ICmdFieldLayout"/>.
    /// Adds a method for setting the raw value of a field.
    /// </summary>
    public interface IFieldLayoutSetValue : ICmdFieldLayout
    {
        /// <summary>Sets the value of the field.</summary>
        /// <param name="value">Value for the field.</param>
        void SetValue(uint value);
    }
}
