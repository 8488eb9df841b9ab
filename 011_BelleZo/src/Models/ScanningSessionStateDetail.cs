/*
 * Sub-states of scanning: populating or updating.
 */
namespace BelleZo.Models
{
    public enum ScanningSessionStateDetail
    {
        Populating,
        Updating
    }
}
