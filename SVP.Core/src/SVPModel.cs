using FTD2XX_NET;
using Mvc.Core.API.Core.Container;
using Mvc.Core.API.Model.Attributes;
using Mvc.Core.API.Model;
using SVP.Core.API.Contracts;
using SVP.Core.API.Defs;

namespace SVP.Core
{
    /// <summary>
    /// All hardware calls resolve the mode by name on each call through the factory; none are held
    /// on to.
    /// </summary>
    [ModelItem(SVPModelNamesDefs.SVPModel)]
    public class SVPModel : ISVPModel
    {
        #region private members
        /// <summary>
        /// An instance of the SVPModeFactory
        /// </summary>
        private ISVPModeFactory<SVPModeNames> m_SVPModeFactory;

        /// <summary>
        /// An instance of MVC container
        /// </summary>
        private IMvcItemContainer m_MvcItemContainer;

        /// <summary>
        /// An instance of the SVP control provider
        /// </summary>
        private ISVPControlProvider m_SVPControlProvider;
        #endregion

        #region IMvcItem implementation

        /// <summary>
        /// Call back when bound to the Mvc Container
        /// </summary>
        /// <param name="mvcItemContainer"></param>
        public void OnBind(IMvcItemContainer mvcItemContainer)
        {
            m_MvcItemContainer = mvcItemContainer;
            m_SVPModeFactory = m_MvcItemContainer.GetModelItem<ISVPModeFactory<SVPModeNames>>("SVPModeFactory");
            m_SVPControlProvider = m_MvcItemContainer.GetModelItem<ISVPControlProvider>("SVPControlProvider");
        }
        #endregion

        #region ISVPModel implementation

        /// <summary>
        /// Progress calls are passed straight to the control provider, so this model and the
        /// provider must both be bound in the same container.
        /// </summary>
        public void StartProgress(uint initialCount)
        {
            m_SVPControlProvider.StartProgress(initialCount);
        }

        public void StopProgress()
        {
            m_SVPControlProvider.StopProgress();
        }

        public void UpdateProgress(uint progressCount)
        {
            m_SVPControlProvider.UpdateProgress(progressCount);
        }
        /// <summary>
        /// Opens the device.
        /// </summary>
        /// <returns></returns>
        public bool OpenDevice(string mode)
        {
            SVPModeNames svpMode = new SVPModeNames() { Mode = mode };
            // The result is used without a null check, so an unknown mode name throws a
            // NullReferenceException here, not false.
            return m_SVPModeFactory.GetSVPModeName(svpMode).OpenDevice();
        }

        /// <summary>
        /// Closes the device.
        /// </summary>
        public void CloseDevice(string mode)
        {
            var svp = m_SVPModeFactory.GetSVPModeName(new SVPModeNames() { Mode = mode });
            svp.CloseDevice();
        }

        /// <summary>
        /// Configures the DBGI.
        /// </summary>
        public void ConfigureDBGI(string mode)
        {
            var svp = m_SVPModeFactory.GetSVPModeName(new SVPModeNames() { Mode = mode });
            svp.ConfigureDBGI();
        }

        /// <summary>
        /// Reads the DBGI.
        /// </summary>
        public void ReadDBGI(out byte[] dbgi_buffer, string mode)
        {
            var svp = m_SVPModeFactory.GetSVPModeName(new SVPModeNames() { Mode = mode });
            svp.ReadDBGI(out dbgi_buffer);
        }

        /// <summary>
        /// Reads the memory.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="size">The size.</param>
        /// <param name="dataBytes">The data bytes.</param>
        /// <returns></returns>
        public bool ReadMemory(uint address, uint size, byte[] dataBytes, string mode)
        {
            var svp = m_SVPModeFactory.GetSVPModeName(new SVPModeNames() { Mode = mode });
            return svp.ReadMemory(address, size, dataBytes);
        }

        /// <summary>
        /// Writes the memory.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="size">The size.</param>
        /// <param name="dataBytes">The data bytes.</param>
        /// <returns></returns>
        public bool WriteMemory(uint address, uint size, byte[] dataBytes, string mode)
        {
            var svp = m_SVPModeFactory.GetSVPModeName(new SVPModeNames() { Mode = mode });
            return svp.WriteMemory(address, size, dataBytes);
        }
        #endregion
    }
}
