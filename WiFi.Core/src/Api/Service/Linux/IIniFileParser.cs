using System.Collections.Generic;

namespace WiFi.Core.Api.Service.Linux
{
    /// <summary>
    /// Reads and writes key and value pairs of the driver debug INI file. It uses a list, so the
    /// order is kept and duplicate keys are allowed.
    /// </summary>
    public interface IIniFileParser
    {
        /// <summary>
        ///     Parse file to list of key and values
        /// </summary>
        /// <param name="filePath">iwlwifi_dbg.ini</param>
        /// <returns></returns>
        List<KeyValuePair<string,string>>  Parse(string filePath);

        /// <summary>
        ///     Write to file the conf dictionary
        /// </summary>
        /// <param name="conf">icwlwifi_dbg.ini</param>
        /// <param name="filePath"></param>
        void WriteConfToFile(List<KeyValuePair<string, string>> conf, string filePath);

        /// <summary>
        /// Gets the value for a key in the parsed configuration.
        /// </summary>
        string GetValueOf(List<KeyValuePair<string, string>> conf, string key);

        /// <summary>
        ///     Set value to the config file iwlwifi_dbg.ini
        /// </summary>
        /// <param name="conf">iwlwifi_dbg.ini</param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        bool SetValue(List<KeyValuePair<string, string>> conf, string key, string value);
    }
}
