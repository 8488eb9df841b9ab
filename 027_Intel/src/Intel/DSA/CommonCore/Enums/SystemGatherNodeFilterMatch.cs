/*
 * Two ways a filter can match: exactly, or by containment.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum SystemGatherNodeFilterMatch
    {
        Exact,
        Contains
    }
}
