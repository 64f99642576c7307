using Mvc.Core.API.Model;

namespace SVP.Core.API.Contracts
{
    /// <summary>
    /// Summary description for ISVPModeFactory.
    /// </summary>
    public interface ISVPModeFactory<in TModeName> : IModel
    {
        /// <summary>
        /// A null result means no mode is registered under that name.
        /// </summary>
        ISVPMode GetSVPModeName(TModeName mode);
    }
}
