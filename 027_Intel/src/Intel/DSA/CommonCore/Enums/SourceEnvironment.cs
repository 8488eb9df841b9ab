/*
 * Names the environment a build or request comes from; each Description attribute holds the
 * display text for its value.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    public enum SourceEnvironment
    {
        [Description("Production")]
        Production = 0,
        [Description("QA")]
        Qa = 1,
        [Description("Development")]
        Dev = 2,
        [Description("Staging")]
        Staging = 3,
    }
}
