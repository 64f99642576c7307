/*
 * Reads a configuration file, deserializes it with Json.NET into the requested type and hands the
 * result to a JSON validator. A missing file, a read or parse error, or a failed validation each
 * comes back as null instead of an exception.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Wtf.Net.Api.Configuration.Wtf;
using Wtf.Net.Api.Validator;

namespace Wtf.Net.Api.Configuration.Loader
{
    public class WtfConfigurationLoader<TWtfConfigObjectType> : IWtfConfigurationLoader<TWtfConfigObjectType>
        where TWtfConfigObjectType : class
    {
        private readonly IJsonValidator<TWtfConfigObjectType> m_JsonValidator;

        /// <summary>
        /// The default factory wires in the standard JsonValidator, while the internal constructor
        /// lets another validator be supplied.
        /// </summary>
        public static IWtfConfigurationLoader<TWtfConfigObjectType> CreateNew() =>
            new WtfConfigurationLoader<TWtfConfigObjectType>(new JsonValidator<TWtfConfigObjectType>());

        internal WtfConfigurationLoader(IJsonValidator<TWtfConfigObjectType> jsonValidator)
        {
            m_JsonValidator = jsonValidator;
        }

        public TWtfConfigObjectType? GetConfigurationFromJson(string configFilePath)
        {
            try
            {
                if (!File.Exists(configFilePath)) return null;

                using (var streamReader = File.OpenText(configFilePath))
                {
                    var jsonData = streamReader.ReadToEnd();
                    var nativeConfigurationObject = JsonConvert.DeserializeObject<TWtfConfigObjectType>(jsonData);
                    // An empty file deserializes to null, which is still passed to the validator;
                    // whether the validator rejects it, accepts it or throws, the method returns
                    // null.
                    return !m_JsonValidator.IsValidJson(nativeConfigurationObject!)
                        ? null
                        : nativeConfigurationObject;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
