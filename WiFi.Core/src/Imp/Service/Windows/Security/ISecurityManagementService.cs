namespace WiFi.Core.Imp.Service.Windows.Security
{
    using System;

    /// <summary>
    /// Security management service interface
    /// </summary>
    internal interface ISecurityManagementService : IDisposable
    {
        /// <summary>
        /// Check this first so UnLockOidHandlers is called only while the handlers are locked.
        /// </summary>
        bool AreOidsHandlersLocked();

        bool UnLockOidHandlers();
    }
}
