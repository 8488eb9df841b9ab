// Stand-in for the battery query of Intel's native DSACoreInterop layer (Windows power/battery device API).
// This one looks for a power supply of type "Battery" under /sys/class/power_supply.
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// The batteries of this machine.
    /// </summary>
    public class Battery
    {
        private const string PowerSupplyDirectory = "/sys/class/power_supply";

        public bool DoesSystemHaveBattery()
        {
            if (!Directory.Exists(PowerSupplyDirectory))
            {
                return false;
            }

            return Directory.GetDirectories(PowerSupplyDirectory)
                .Select(d => Path.Combine(d, "type"))
                .Any(f => File.Exists(f) && File.ReadAllText(f).Trim() == "Battery");
        }
    }
}
