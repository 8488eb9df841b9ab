using System.ComponentModel;

namespace BelleZo.Models
{
    /// <summary>
    /// The type of detection used to determine if an update is required
    /// </summary>
    public enum DetectionType
    {
        /// <summary>
        /// By Hardware Id.
        /// </summary>
        [Description("Default - By Hardware Id")]
        Default = 0,

        /// <summary>
        /// By Installer GUID.
        /// </summary>
        [Description("Installer GUID")]
        Guid = 1,

        /// <summary>
        /// By Custom Detection.
        /// </summary>
        Custom = 2

    }
}
