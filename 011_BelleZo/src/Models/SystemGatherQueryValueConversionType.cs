/*
 * Lists the conversions that can be applied to a gathered value before it is reported, such as
 * unit scaling to gigabytes.
 */
namespace BelleZo.Models
{
    public enum SystemGatherQueryValueConversionType
    {
        /// <summary>
        /// None is 0, so a value with no conversion set is left as gathered.
        /// </summary>
        None,

        Culture,

        BytesToGbsRound,

        BytesToGbs,

        KbsToGbs,

        MbsToGbs,

        FixedWidthDate,

        OnOff,

        DeviceAvailability,

        ConfigManagerErrorCode,

        ProcessorArchitecture,

        ProcessorVoltage,

        SystemType,

        ChipsetName,

        IntelBios,

        Revision,

        ProcessorId,

        NucFix,
    }
}
