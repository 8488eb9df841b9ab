/*
 * Payload update kinds, with -1 for error and 3 for invalid around none, full and patch.
 */
namespace BelleZo.Models
{
    public enum PayloadUpdateType
    {
        Error = -1,
        None = 0,
        Full = 1,
        Patch = 2,
        Invalid = 3
    };
}
