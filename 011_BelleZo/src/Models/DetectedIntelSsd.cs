/*
 * Describes one detected drive and derives its vendor and model from the "ven_" and "prod_"
 * segments of the device id. For NVMe drives, whose id gives the vendor as NVME, it falls back to
 * the user-visible DeviceName. Vendor and model are cached after the first lookup, and GetModel
 * calls GetVendor first so the NVMe check can run.
 */
using System;
using System.Collections.Generic;

namespace BelleZo.Models
{
    public class DetectedIntelSsd
    {
        private string _vendor;
        private string _model;

        public Device Device { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNameDisplay { get; set; }
        public string InstalledFirmwareVersion { get; set; }
        public string AvailableFirmwareVersion { get; set; }
        public bool IsIntelOem { get; set; }

        /// <summary>
        /// Returns null when either version is unknown; otherwise it returns true for any
        /// case-insensitive difference, including an installed version that is newer.
        /// </summary>
        public bool? IsFirmwareOutOfDate()
        {
            if (AvailableFirmwareVersion != null && InstalledFirmwareVersion != null)
                return !InstalledFirmwareVersion.Equals(AvailableFirmwareVersion, StringComparison.OrdinalIgnoreCase);

            return null;
        }

        public string GetVendor()
        {
            // Only the vendor read from the id is cached. The NVMe-to-INTEL substitution below
            // runs again on every call and reads the current DeviceName.
            _vendor = _vendor ?? GetDeviceIdPart(Device?.DeviceId, VENDOR_PREFIX);

            // First check if NMVe SED
            if (_vendor != null && _vendor.ToUpperInvariant() == "NVME")
            {
                IsNvme = true;

                // Return what the USER_DEVICE_NAME says is the vendor
                if (DeviceName != null && DeviceName.ToUpperInvariant().StartsWith("INTEL "))
                    return "INTEL";           
            }

            // SATA
            return _vendor;
        }

        public string GetModel()
        {
            if (_model != null)
                return _model;

            if (_vendor == null)
                GetVendor();

            // First check if NMVe SED
            if (_vendor != null && _vendor.ToUpperInvariant() == "NVME")
            {
                // Return what the USER_DEVICE_NAME says is the model
                if (DeviceName != null && DeviceName.ToUpperInvariant().StartsWith("INTEL "))
                {
                    // Example: a DeviceName of "INTEL ABC 123" splits into ["INTEL", "ABC",
                    // "123"], so the model is "ABC".
                    var split = DeviceName.Split(' ');

                    if (split.Length > 1)
                        return _model = split[1];
                }
            }

            // Return SATA model
            return _model = GetDeviceIdPart(Device?.DeviceId, PRODUCT_PREFIX);
        }

        internal List<string> SupportedFirmwareUpdates { get; set; }

        internal bool IsNvme { get; set; }

        private string GetDeviceIdPart(string deviceId, string prefix)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return null;

            // Example: "SCSI\DISK&VEN_ABC&PROD_XYZ\4&1" splits on backslash. The second part is
            // then split on '&', and the first item that starts with the prefix (ignoring case)
            // loses it, so "ven_" gives "ABC".
            var split = deviceId.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            var split2 = split[1].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var split2Item in split2)
            {
                if (split2Item.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return split2Item.Substring(prefix.Length);
                }
            }

            return null;
        }

        private const string VENDOR_PREFIX = "ven_";
        private const string PRODUCT_PREFIX = "prod_";
    }
}
