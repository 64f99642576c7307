/*
 * Builds a new WlanClient on each call, passing through whether it registers to events.
 */
using WiFi.Core.Api.Oids.Sender.Imp;

namespace WiFi.Core.Api.Oids.Sender
{
    public class WlanClientFactory : IWlanClientFactory
    {
        /// <inheritdoc />
        public IWlanClient GetWlanClient(bool registerToEvents = true) => new WlanClient(registerToEvents);
    }
}
