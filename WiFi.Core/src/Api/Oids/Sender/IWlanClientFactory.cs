/*
 * Supplies a WLAN client that, by default, is registered to its events.
 */
namespace WiFi.Core.Api.Oids.Sender
{
   public interface IWlanClientFactory
    {
        IWlanClient GetWlanClient(bool registerToEvents = true);
    }
}
