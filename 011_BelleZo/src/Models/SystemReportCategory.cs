/*
 * Lists the categories that system report entries are grouped under.
 */
namespace BelleZo.Models
{
    public enum SystemReportCategory
    {
        Unknown,
        /// <summary>
        /// Undefined is an alias with the same value as Unknown, so the two compare equal, and
        /// either name may appear when the value is formatted.
        /// </summary>
        Undefined = Unknown,
        Computer,
        OperatingSystem,
        Processor,
        Chipset,
        Graphics,
        Audio,
        NetworkingAndIo,
        Memory,
        Storage,
        Other
    }
}
