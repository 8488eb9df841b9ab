/*
 * Holds one snapshot of the system's devices and matches their hardware IDs against configured ID
 * fragments. EnumerateDevices must run first to fill Devices. Both IsAnyDevicePresent overloads
 * then scan that snapshot in parallel, so Chipset and ArcDevice can share one instance and one
 * enumeration. A match is a case-insensitive substring test, and results are gathered under one
 * lock with duplicates removed. Result order follows thread scheduling, not device order.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DSAArcDetect64.Models
{
    public class AvailableDevices
    {
        protected DSACoreInterop.DeviceEnumerator DeviceEnumerator { get; set; }
        /// <summary>
        /// Null until EnumerateDevices runs. The matching methods hand it straight to
        /// Parallel.ForEach, which throws on a null source.
        /// </summary>
        protected List<DSACoreInterop.Device> Devices { get; set; }
        /// <summary>
        /// Guards the result lists that the parallel iterations add to.
        /// </summary>
        private readonly object _lock = new object();

        public AvailableDevices()
        {
            DeviceEnumerator = new DSACoreInterop.DeviceEnumerator();
        }

        /// <summary>
        /// Replaces the snapshot on each call, so later matches see only the newest list.
        /// </summary>
        public void EnumerateDevices()
        {
            Devices = DeviceEnumerator.EnumerateDevices();
        }

        /// <summary>
        /// Matches chipset entries by DeviceId and ignores whether a device reports itself present.
        /// A known ID that is a substring of a hardware ID counts, in any case: "DEV_12" matches
        /// "PCI\dev_12&amp;REV_01". Returns true when at least one configured entry matched. An
        /// empty known list or empty device list gives empty outputs and false.
        /// </summary>
        public bool IsAnyDevicePresent(List<ChipsetDeviceConfig> knownDevices, out List<ChipsetDeviceConfig> matchedChipsetDevices, out List<DSACoreInterop.Device> matchedDevices)
        {
            List<ChipsetDeviceConfig> _matchedChipsetDevices = new List<ChipsetDeviceConfig>();
            List<DSACoreInterop.Device> _matchedDevices = new List<DSACoreInterop.Device>();
            Parallel.ForEach(Devices, device =>
            {
                foreach (var hardwareId in device.HardwareIds)
                {
                    foreach (var knownDevice in knownDevices)
                    {
                        if (hardwareId.IndexOf(knownDevice.DeviceId, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            // List<T> is not thread-safe, and the Contains check and the Add must
                            // happen together. This way an entry or device hit by two threads is
                            // stored once.
                            lock (_lock) // Critical Section
                            {
                                if (_matchedChipsetDevices.Contains(knownDevice) == false)
                                {
                                    _matchedChipsetDevices.Add(knownDevice);
                                }

                                if (_matchedDevices.Contains(device) == false)
                                {
                                    _matchedDevices.Add(device);
                                }
                            }
                        }
                    }
                }
            });

            matchedChipsetDevices = _matchedChipsetDevices;
            matchedDevices = _matchedDevices;
            return (_matchedChipsetDevices.Count > 0);
        }

        /// <summary>
        /// Works like the chipset overload but over plain ID strings, and returns the matched
        /// strings themselves.
        /// </summary>
        public bool IsAnyDevicePresent(List<string> knownDevices, out List<string> matchedDeviceIds, out List<DSACoreInterop.Device> matchedDevices)
        {
            List<string> _matchedDeviceIds = new List<string>();
            List<DSACoreInterop.Device> _matchedDevices = new List<DSACoreInterop.Device>();
            Parallel.ForEach(Devices, device =>
            {
                foreach (var hardwareId in device.HardwareIds)
                {
                    foreach (string knownDevice in knownDevices)
                    {
                        if (hardwareId.IndexOf(knownDevice, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            // A device whose IsPresent is false adds no match, even when its
                            // hardware ID contains a known ID.
                            if (device.IsPresent)
                            {
                                lock (_lock) // Critical Section
                                {
                                    if (_matchedDeviceIds.Contains(knownDevice) == false)
                                    {
                                        _matchedDeviceIds.Add(knownDevice);
                                    }

                                    if (_matchedDevices.Contains(device) == false)
                                    {
                                        _matchedDevices.Add(device);
                                    }
                                }
                            }
                        }
                    }
                }
            });

            matchedDeviceIds = _matchedDeviceIds;
            matchedDevices = _matchedDevices;
            return (matchedDeviceIds.Count > 0);
        }
    }
}
