/*
 * Names file kinds by extension; each supported member's Description holds its extension with the
 * leading dot, while Unsupported, the default value 0, has no Description.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum FileExtensionType
    {
        Unsupported,
        [System.ComponentModel.Description(".exe")]
        Exe,
        [System.ComponentModel.Description(".zip")]
        Zip,
        [System.ComponentModel.Description(".msi")]
        Msi,
        [System.ComponentModel.Description(".reg")]
        Reg,
        [System.ComponentModel.Description(".drg")]
        Drg,
    }
}
