/*
 * A single launch message identifier, Imas, fixed at 1.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum LaunchMessages
    {
        Imas = 1
    }
}
