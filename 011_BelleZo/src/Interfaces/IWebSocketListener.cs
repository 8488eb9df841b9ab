/*
 * Contract for a WebSocket listener with an HTTP port, start and stop controls, and broadcast to
 * all clients.
 */
using System.Threading.Tasks;

namespace BelleZo.Interfaces
{
    public interface IWebSocketListener
    {
        int HttpPort { get; }

        bool StartListening();

        void StopListening();

        Task SendMessageToAllClients(string message);
    }
}
