/*
 * Kinds of installable item, numbered 0 to 4 in the order declared.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum InstallKind
    {
        Driver,
        Software,
        Bios,
        Firmware,
        Reg
    }
}
