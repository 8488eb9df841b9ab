using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    ///     Additional Messages to show with the update
    /// </summary>
    public enum AdditionalUpdateMessages
    {
        /// <summary>
        /// Values are explicit and non-contiguous; None is 0, the default.
        /// </summary>
        None,
        ToolboxEol = 2,
        InstallImas = 5,
        InstallImasFirmware = 6,
        ImasEol = 8,
    }
}
