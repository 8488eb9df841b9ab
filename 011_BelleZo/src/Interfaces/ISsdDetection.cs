using DSA.DeviceAdapter.DsaIntel.ThermalMemory.Adapter.Models;
using BelleZo.Models;
using BelleZo.Models.CustomDetection;
using BelleZo.Providers.CustomDetection;
using System.Collections.Generic;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Source of the SSDs found on the running platform, returned as DetectedSsd entries.
    /// </summary>
    public interface ISsdDetection
    {
        /// <summary>
        /// Retreive the ssd drives on the platform
        /// </summary>
        /// <returns></returns>
        List<DetectedSsd> GetDrives();
    }
}
