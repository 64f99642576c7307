using System.Collections.Generic;
using System.Diagnostics;

namespace PRINEREL.WiFiMonitor.Net.Service
{
    /// <summary>
    /// Reads the Wi-Fi adapter's performance counters and its interface description.
    /// </summary>
    public interface IPCWCounter
    {
        string getWlanInterfaceDscrp();

        float getTptCntrNextValue(PerformanceCounter tptCntr);

        List<PCWCounterData> WifiMonitorPCW(string categoryName);
    }
}
