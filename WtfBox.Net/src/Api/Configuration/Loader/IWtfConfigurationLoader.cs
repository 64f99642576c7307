/*
 * Contract for reading a configuration object of a given class type from a JSON file; the result
 * is null when no usable object can be produced.
 */
using Wtf.Net.Api.Configuration.Wtf;

namespace Wtf.Net.Api.Configuration.Loader
{
    public interface IWtfConfigurationLoader<out TWtfConfigObjectType> where TWtfConfigObjectType : class
    {
        TWtfConfigObjectType? GetConfigurationFromJson(string configFilePath);
    }
}
