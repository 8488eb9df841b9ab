using BelleZo.Models;

namespace BelleZo.Helpers
{
    public static class SoftwareConfigurationHelper
    {
        /// <summary>
        /// The version of a record's component: the component's own version, else the record's.
        /// </summary>
        public static string GetVersion(SoftwareConfiguration configuration, SoftwareConfigurationComponent component)
        {
            return component?.Version ?? configuration.Version;
        }
    }
}
