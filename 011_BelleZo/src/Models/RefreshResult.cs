/*
 * Refresh outcomes, with -1 for error, 0 for repopulate only, and 1 for refresh then repopulate.
 */
namespace BelleZo.Models
{
    public enum RefreshResult
    {
        Error = -1,
        Repopulate = 0,
        RefreshAndRepopulate = 1
    }
}
