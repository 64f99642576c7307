using PRINEREL.BiosTool.Net.Data;
using WtfPlugin.Net.Api.Service.Logger;

namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Generate list of valid ACPI addresses and values to lookup list of valid UEFI variables with GUIDS.
    /// </summary>
    internal interface IBiosValidator
    {
        /// <summary>
        /// Returns validated config structures.
        /// </summary>
        ValidatedBiosConf ValidateConfig(BiosConf biosConf);

        /// <summary>
        /// Supplies the logger; nothing in this interface forces calling it before ValidateConfig.
        /// </summary>
        void Init(ILogger logger);
    }
}
