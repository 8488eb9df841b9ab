/*
 * Lists the types of message sent over the web socket.
 */
namespace BelleZo.Models
{
    public enum WebSocketMessageType
    {
        Test = 0,
        OpenDialogFolderResult,
        IcipDialogResult,
    }
}
