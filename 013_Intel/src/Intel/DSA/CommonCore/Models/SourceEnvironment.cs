/*
 * Four environments, with Production at 0, so it is the default.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum SourceEnvironment
    {
        Production,
        Qa,
        Dev,
        Staging
    }
}
