/*
 * Manages a connection to a URL and port: sending string messages, pinging, and reconnecting. It
 * reports received messages, connection changes and errors through events.
 */
using System;
using System.Threading.Tasks;

namespace MagnuM
{
    public interface IDataTransfer
    {
        Task<bool> ConnectAsync(string url, int port);
        void Disconnect();
        void Reconnect();

        Task SendMessageAsync(string message);

        void StartPing();
        void StopPing();

        event Action<string> MessageRecived;
        event Action Connected;
        event Action Disconnected;
        event Action OnReconnect;
        event Action<string> Error;
    }
}
