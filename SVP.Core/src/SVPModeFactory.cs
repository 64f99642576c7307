using System.Collections.Concurrent;
using System.Collections.Generic;
using Mvc.Core.API.Core.Container;
using Mvc.Core.API.Model.Attributes;
using Mvc.Core.API.Model;
using SVP.Core.API.Contracts;

namespace SVP.Core
{
    /// <summary>
    /// SVPModeNames structure for passing in/out the mode name in the correct format
    /// </summary>
     public struct SVPModeNames
    {
        /// <summary>
        /// The struct is the dictionary key, so modes are matched by ordinal string equality on
        /// Mode.
        /// </summary>
        public string Mode { get; set; }
    }
    /// <summary>
    /// SVPModeDefinitions declaring the mode name
    /// </summary>
    public static class SVPModeDefinitions
    {
        // Defining const string for the different modes
        public const string Bonsai = "Bonsai";
    }
    /// <summary>
    /// SVPModeFactory
    /// initialises a factory object to instanciate SVP mode instances
    /// </summary>
    [ModelItem("SVPModeFactory")]
    public class SVPModeFactory : ISVPModeFactory<SVPModeNames>
    {
        private IMvcItemContainer m_MvcItemContainer;
        private readonly ConcurrentDictionary<SVPModeNames, ISVPMode> m_SVPModeDictionary = new ConcurrentDictionary<SVPModeNames, ISVPMode>();

        public void OnBind(IMvcItemContainer mvcItemContainer)
        {
            m_MvcItemContainer = mvcItemContainer;
            CreateSVPModes();
        }

        /// <summary>
        /// Create the SVP modes
        /// </summary>
        private void CreateSVPModes()
        {
            // If the container is null or the lookup fails, a null mode is still stored under
            // "Bonsai".
            var bonsaiMode = m_MvcItemContainer?.GetModelItem<ISVPMode>("SVPBonsaiModel");
            m_SVPModeDictionary.TryAdd(new SVPModeNames() { Mode = SVPModeDefinitions.Bonsai }, bonsaiMode);
        }

        /// <summary>
        /// Gets the implementation of SVPMode
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        public ISVPMode GetSVPModeName(SVPModeNames mode)
        {
            // The modes are created lazily if OnBind ran before they could be made; a rebuild only
            // happens while the dictionary is empty.
            if (m_SVPModeDictionary.Count == 0)
            {
                CreateSVPModes();
            }

            // An unknown mode gives null, and every SVPModel method then dereferences that result.
            m_SVPModeDictionary.TryGetValue(mode, out var value);
            return value;
        }
    }
}
