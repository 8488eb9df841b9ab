/*
 * Outcomes of folder selection: cancelled, selected, or one of three error cases.
 */
namespace BelleZo.Models
{
    public enum SelectFolderResult
    {
        Cancelled,
        FolderSelected,
        ErrorDialogOpen,
        ErrorServiceHelper,
        InvalidFolderSelected
    };
}
