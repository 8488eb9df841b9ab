/*
 * Three enums describing an update package: its kind, how it is detected, and whether it applies
 * or needs updating. Only two detection values carry display text.
 */
namespace BelleZo.Models
{
    public enum UpdateType
    {
        Driver,
        Firmware
    }

    public enum DetectionType
    {
        [System.ComponentModel.Description("Default - By Hardware Id")]
        Default,
        [System.ComponentModel.Description("Installer GUID")]
        Guid,
        Custom
    }

    public enum UpdateStatus
    {
        NotApplicable,
        UpToDate,
        NeedsUpdate,
        NeedsUpdateBlocked
    }
}
