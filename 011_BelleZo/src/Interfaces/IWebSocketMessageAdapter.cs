/*
 * Contract that wraps a message type and its data into a WebSocketMessage.
 */
using BelleZo.Models;

namespace BelleZo.Interfaces
{
    public interface IWebSocketMessageAdapter
    {
        WebSocketMessage GetMessage(WebSocketMessageType messageName, object data);
    }
}
