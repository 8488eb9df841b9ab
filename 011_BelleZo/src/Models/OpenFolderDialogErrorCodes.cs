/*
 * Folder dialog result codes: zero for success, one for a failed tray request.
 */
namespace BelleZo.Models
{
    public enum OpenFolderDialogErrorCodes
    {
        NoError = 0,
        TrayRequestFailed = 1
    }
}
