using System;
using System.Linq;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;

namespace BelleZo.Controllers.Computer
{
    /// <summary>
    /// Chooses among the drivers of a device.
    /// </summary>
    public class DriverController : LoggingBaseClass
    {
        private const string MICROSOFT = "Microsoft";

        /// <summary>
        /// Gets the most recent driver of the device (highest version, then latest release date) that Microsoft does not provide.
        /// </summary>
        /// <param name="device">The device</param>
        /// <returns>The driver, or null if the device has no driver other than Microsoft's</returns>
        public Driver GetMostRecentNonMicrosoftDriver(Device device)
        {
            return device.Drivers
                .Where(driver => driver.Manufacturer == null || driver.Manufacturer.IndexOf(MICROSOFT, StringComparison.OrdinalIgnoreCase) < 0)
                .OrderByDescending(driver => driver.Version)
                .ThenByDescending(driver => driver.ReleaseDate)
                .FirstOrDefault();
        }
    }
}
