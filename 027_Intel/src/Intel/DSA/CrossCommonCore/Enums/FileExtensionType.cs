/*
 * Maps file kinds to their extension text through Description attributes; Unsupported is 0 and
 * carries no description.
 */
using System.ComponentModel;

namespace Intel.DSA.CrossCommonCore.Enums
{
    public enum FileExtensionType
    {
        Unsupported = 0,

        [Description(".exe")]
        Exe = 1,

        [Description(".zip")]
        Zip = 2,

        [Description(".msi")]
        Msi = 3,

        [Description(".reg")]
        Reg = 4,

        [Description(".drg")]
        Drg = 5,
    }
}
