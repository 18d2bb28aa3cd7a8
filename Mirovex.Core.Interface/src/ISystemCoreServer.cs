/*
 * Contract for system information, subscribing to and unsubscribing from an event server by host
 * and port, and a connection check.
 */
using Mirovex.Core.Interface.Data;

namespace Mirovex.Core.Interface
{
    public interface ISystemCoreServer
    {
        SystemInfo GetSystemInfo();

        bool SubscribeToEventServer(string host, int port);

        bool UnsubscribeToEventServer(string host, int port);

        bool VerifyConnection();
      
    }
}
