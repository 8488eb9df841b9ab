/*
 * Enumerates devices through DSACoreInterop's device enumerator and filters them with a predicate.
 * It loads drivers only for the devices that pass, then turns each into a read-only Device. The
 * two Get methods run that enumeration on a thread-pool task with different filters. The static
 * helpers then log or record the collection returned. Errors from the interop go into a list that
 * is traced after enumeration ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Models;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers.Computer
{
    /// <summary>
    /// Reads the devices of this computer and their drivers from the interop's device layer.
    /// </summary>
    public class DeviceController : LoggingBaseClass, IDevices
    {
        private readonly uint _telemetrySessionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceController"/> class.
        /// </summary>
        /// <param name="telemetrySessionId">Telemetry session the device scan belongs to</param>
        public DeviceController(uint telemetrySessionId)
        {
            _telemetrySessionId = telemetrySessionId;
        }

        /// <summary>
        /// Gets the devices that have a supported hardware ID, with their drivers.
        /// </summary>
        public Task<ReadOnlyCollection<Device>> GetDevices()
        {
            // A null filter gives the enumerator no class filter, so IncludeDevice alone decides
            // which devices are kept.
            return Task.Run(() => EnumerateDevices(null, device => device.IncludeDevice()));
        }

        /// <summary>
        /// Gets the SCSI devices, with their drivers.
        /// </summary>
        public Task<ReadOnlyCollection<Device>> GetScsiDevices()
        {
            // The "SCSI" filter narrows the enumeration, and IsScsiDevice checks each device
            // again.
            return Task.Run(() => EnumerateDevices("SCSI", device => device.IsScsiDevice()));
        }

        /// <summary>
        /// Writes the devices and their drivers to the log.
        /// </summary>
        public static void LogDevices(ReadOnlyCollection<Device> devices)
        {
            foreach (var device in devices)
            {
                // The hardware IDs are joined with ", ", so a device without any shows an empty
                // list.
                Logging.TraceInformation($"Device {device.DeviceId}: {device.Name}, {device.Manufacturer}, hardware IDs {string.Join(", ", device.HardwareIds)}", typeof(DeviceController));
                foreach (var driver in device.Drivers)
                {
                    // The release date uses the current culture's short date format; a driver
                    // without a date shows DateTime.MinValue, as EnumerateDevices fills it.
                    Logging.TraceInformation($"Driver of {device.DeviceId}: {driver.Description}, {driver.Manufacturer}, {driver.Version}, {driver.ReleaseDate:d}, {driver.InfFile}", typeof(DeviceController));
                }
            }
        }

        /// <summary>
        /// Records the devices to telemetry, one event per device.
        /// </summary>
        public static void RecordDevices(ReadOnlyCollection<Device> devices)
        {
            foreach (var device in devices)
            {
                // The first hardware ID stands for the device, and the device ID is used when
                // there is none. A null manufacturer becomes an empty string, so every event
                // carries both details.
                var details = new Dictionary<TelemetryEventDetail, BaseDetailValue>
                {
                    { TelemetryEventDetail.HardwareId, new TelemetryStringValue(device.HardwareIds.Count > 0 ? device.HardwareIds[0] : device.DeviceId) },
                    { TelemetryEventDetail.Manufacturer, new TelemetryStringValue(device.Manufacturer ?? string.Empty) }
                };
                // Each device records one event, so an empty collection records nothing.
                Telemetry.RecordSingleEvent(TelemetrySessionName.Scan, TelemetryEvent.Device, details);
            }
        }

        /// <summary>
        /// The interop calls fill the shared exceptions list. Its entries are only traced, not
        /// rethrown, so the caller can get a partial collection without seeing an error.
        /// </summary>
        private ReadOnlyCollection<Device> EnumerateDevices(string filter, Func<MutableDevice, bool> include)
        {
            TraceMethodStart($"filter: {filter}");
            var exceptions = new List<Exception>();
            var devices = new List<Device>();
            foreach (var interopDevice in new DSACoreInterop.DeviceEnumerator(filter, 0).EnumerateDevices(exceptions))
            {
                var mutableDevice = new MutableDevice(interopDevice);
                // The predicate runs before FinishLoadingInteropData, so excluded devices skip the
                // rest of the loading, and their drivers are never enumerated.
                if (!include(mutableDevice))
                {
                    continue;
                }
                mutableDevice.FinishLoadingInteropData();
                foreach (var interopDriver in interopDevice.EnumerateDrivers(exceptions))
                {
                    // Every driver the interop lists is marked installed, and a missing release
                    // date becomes DateTime.MinValue.
                    mutableDevice.Drivers.Add(new MutableDriver
                    {
                        Description = interopDriver.Description,
                        ReleaseDate = interopDriver.ReleaseDate ?? DateTime.MinValue,
                        InfFile = interopDriver.InfFile,
                        Version = interopDriver.Version,
                        Manufacturer = interopDriver.Manufacturer,
                        IsInstalled = true
                    });
                }
                // The Device is built after the drivers are added, so it holds the full driver
                // list.
                devices.Add(new Device(mutableDevice));
            }
            foreach (var exception in exceptions)
            {
                Logging.TraceError(exception, GetType());
            }
            TraceMethodEnd($"{devices.Count} devices");
            return new ReadOnlyCollection<Device>(devices);
        }
    }
}
