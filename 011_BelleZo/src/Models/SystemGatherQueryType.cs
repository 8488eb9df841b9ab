/*
 * Lists the sources that a system-gather query can read from, such as WMI, the registry or
 * Thunderbolt data.
 */
namespace BelleZo.Models
{
    public enum SystemGatherQueryType
    {
        /// <summary>
        /// Unknown is 0, so an unset query type reads as Unknown.
        /// </summary>
        Unknown,

        Resources,

        WmiProperties,

        WmiProperty,

        WmiComputerSystem,

        WmiDriverProperty,

        RegistryValue,

        RegistryDotNetFrameworkVersions,

        RegistryInstalledInternetBrowsers,

        RegistryDefaultInternetBrowser,

        ThunderboltControllerProperty,

        ThunderboltDeviceProperties
    }
}
