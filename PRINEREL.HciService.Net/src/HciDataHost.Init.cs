using System;
using System.Collections.Generic;
using Etw.Core.Api.DataCollector.Factory;
using PRINEREL.HciService.Net.Service;
using WtfPlugin.Net.Api.Service.Context;

namespace PRINEREL.HciService.Net.Host
{
    /// <summary>
    /// The constructor half of HciDataHost: nothing is collected until SetConfig names providers.
    /// </summary>
    public partial class HciDataHost
    {
        public HciDataHost(IDataCollectorFactory dataCollectorFactory, IHciEtwLogger hciEtwLogger, IServiceContext serviceContext)
        {
            m_DataCollectorFactory = dataCollectorFactory;
            m_HciEtwLogger = hciEtwLogger;
            m_ServiceContext = serviceContext;
            // Hard-coded temp directory used when no other temp directory is available.
            m_TempDirFallBack = "C:\\OSData\\SystemData\\Temp\\PRINEREL2G\\Temp";
            // Microsoft-Windows-WLAN-AutoConfig.
            m_msft_wlan_auto_cfg = new Guid("9580D7DD-0379-4658-9870-D5BE7D52D6DE");
            m_Providers = new List<Guid>();
            m_ProvidersFilters = new Dictionary<Guid, ProviderDetails>();
            // m_msft_bth_bthport is read here, so it must already be set by a field initializer,
            // which runs before this body.
            m_TelemetryFilters = new Dictionary<Guid, List<int>> { { m_msft_bth_bthport, new List<int> { HID_EVENT_ID } } };
        }
    }
}
