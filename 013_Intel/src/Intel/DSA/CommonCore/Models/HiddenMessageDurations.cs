/*
 * How long a message stays hidden, with explicit values 0 to 2.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum HiddenMessageDurations
    {
        Month = 0,
        Week = 1,
        Forever = 2
    }
}
