/*
 * Install modes, with Default at 0, so an unset value reads as Default.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum InstallMode
    {
        Default,
        Clean,
        Express,
        Custom
    }
}
