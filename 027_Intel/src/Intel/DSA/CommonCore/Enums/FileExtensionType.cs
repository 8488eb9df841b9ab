/*
 * Lists supported file extensions, each tagged with its dotted text in a Description attribute.
 * Unsupported comes first, so it is the default value 0.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    public enum FileExtensionType
    {
        Unsupported,

        [Description(".exe")]
        Exe,

        [Description(".zip")]
        Zip,

        [Description(".msi")]
        Msi,

        [Description(".reg")]
        Reg,

        [Description(".drg")]
        Drg,
    }
}
