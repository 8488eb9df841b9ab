/*
 * Filter match modes: Exact at 0, which is the default, or Contains.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum SystemGatherNodeFilterMatch
    {
        Exact,
        Contains
    }
}
