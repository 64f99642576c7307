/*
 * Minimal lifecycle contract for a host that can be started and stopped.
 */
namespace Wtf.Net.Api.Host
{
    public interface IWtfHost
    {
        void Start();

        void Stop();
    }
}
