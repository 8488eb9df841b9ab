using System.Text.Json;
using System.Threading.Tasks;
using BelleZo.Interfaces;
using BelleZo.Models;

namespace BelleZo.Controllers.DsaWebClient
{
    /// <summary>
    /// Sends the results of the dialogs that the service opens for the DSA web client to the clients of its web
    /// socket listener.
    /// </summary>
    public class WebSocketController
    {
        /// <summary>
        /// The service's web socket listener; while none is set, the messages go nowhere.
        /// </summary>
        public static IWebSocketListener Listener { get; set; }

        public Task SendIcipDialogResult(string result)
        {
            return Send(WebSocketMessageType.IcipDialogResult, null, result);
        }

        public Task SendIcipDialogResult(WebSocketErrorCode errorCode, string message)
        {
            return Send(WebSocketMessageType.IcipDialogResult, errorCode, message);
        }

        public Task SendOpenFolderDialogResult(WebSocketErrorCode? errorCode, string folder)
        {
            return Send(WebSocketMessageType.OpenDialogFolderResult, errorCode, folder);
        }

        private static Task Send(WebSocketMessageType type, WebSocketErrorCode? errorCode, string data)
        {
            var listener = Listener;
            if (listener == null)
            {
                return Task.FromResult(0);
            }

            return listener.SendMessageToAllClients(JsonSerializer.Serialize(new { Type = type, ErrorCode = errorCode, Data = data }));
        }
    }
}
