/*
 * Scan client kinds are numbered by declaration order from 1, so PsmScanClientId is 1 and
 * P2PClientScanClientId is 9.
 */
#pragma warning disable CA1069

namespace EventViewer.Core.Imp.Parser.WiFi.Defs
{
    public enum ScanClientId : int
    {
        PsmScanClientId = 1,
        NloScanClientId,
        OsScanClientId,
        MmacScanClient,
        PolicyScanClientId,
        BgScanClientId,
        WfdMgrScanClientId,
        PeriodicScanClient,
        P2PClientScanClientId,
    }
}
