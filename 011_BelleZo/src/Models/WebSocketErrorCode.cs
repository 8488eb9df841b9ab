/*
 * Lists the error codes sent over the web socket.
 */
namespace BelleZo.Models
{
    public enum WebSocketErrorCode
    {
        Test = 0,
        /// <summary>
        /// Members after Test take implicit values counting up from 0, as the trailing comments
        /// record, so inserting a member renumbers those after it.
        /// </summary>
        OpenFolderDialog_InvalidDirectoryChosen, // = 1
        OpenFolderDialog_ErrorSavingSetting, // = 2
        OpenFolderDialog_UserCancelled, // = 3
        OpenFolderDialog_ErrorOpeningDialog, // = 4

        OpenIcipDialog_ErrorGettingResult, // = 5
        TrayMessageBoxException, // = 6
    }
}
