/*
 * The same three durations as for messages, used for hidden updates.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum HiddenUpdateDurations
    {
        Month = 0,
        Week = 1,
        Forever = 2
    }
}
