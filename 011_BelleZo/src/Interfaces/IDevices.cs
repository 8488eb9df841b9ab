using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BelleZo.Models;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// The devices of this computer.
    /// </summary>
    public interface IDevices
    {
        /// <summary>
        /// Gets the devices that have a supported hardware ID, with their drivers.
        /// </summary>
        Task<ReadOnlyCollection<Device>> GetDevices();

        /// <summary>
        /// Gets the SCSI devices, with their drivers.
        /// </summary>
        Task<ReadOnlyCollection<Device>> GetScsiDevices();
    }
}
