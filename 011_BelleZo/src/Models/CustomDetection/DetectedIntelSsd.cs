/*
 * Models what drive detection reports and the configuration data used to pick firmware updates for
 * a drive. DetectedSsd holds the raw name, path, serial and installed firmware read from a drive,
 * and DetectedIntelSsd copies those values and adds the available version and related details.
 * SsdDriveData indexes SsdDrive records by model, and SsdDriveFirmwareData indexes FirmwareMap
 * entries by module name. Both upper-case their keys with the invariant culture, so lookups ignore
 * case. GetDrives returns the same collection type that the drive overloads of GetLatestVersion
 * and GetSupportedUpdates take. SsdFirmwareTool tracks the operating systems for which a tool is
 * active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Models;

namespace BelleZo.Models.CustomDetection
{
    public class DetectedSsd
    {
        public String DeviceName { get; set; }
        public String DevicePath { get; set; }
        public String DeviceNameDisplay { get; set; }
        public String InstalledFirmwareVersion { get; set; }
        public String SerialNumber { get; set; }

        public Boolean IsIntelSsd()
        {
            // A null name is never a match; otherwise the name must begin with one of two fixed
            // prefixes, compared case-insensitively, each ending in a space so that a longer first
            // word does not match.
            return DeviceName != null && (DeviceName.StartsWith("INTEL ", StringComparison.OrdinalIgnoreCase) || DeviceName.StartsWith("NVMe INTEL ", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Takes the second space-separated word, or the third when the first word is "NVMe". For
        /// example, "NVMe ABC SSDX 512" gives "SSDX" and "ABC SSDY" gives "SSDY", while a one-word
        /// name gives null.
        /// </summary>
        public virtual String GetModel()
        {
            var split = DeviceName.Split(' ');
            if (split.Length > 1)
            {
                // With a two-word name such as "NVMe ABC", the length check fails and the second
                // word "ABC" is returned instead.
                if (split[0].Equals("NVMe", StringComparison.OrdinalIgnoreCase) && split.Length > 2)
                    return split[2];
                return split[1];
            }
            return null;
        }
    }

    public class DetectedSsdFirmwareTool : SsdFirmwareTool
    {
        public String Version { get; set; }

        /// <summary>
        /// The base constructor runs first and creates the empty SupportedOses list that the loop
        /// below fills.
        /// </summary>
        public DetectedSsdFirmwareTool(SsdFirmwareTool firmwareTool, String version)
        {
            this.Name = firmwareTool.Name;
            this.NameResourceId = firmwareTool.NameResourceId;
            this.Guid = firmwareTool.Guid;
            this.EolToolPresentMsgId = firmwareTool.EolToolPresentMsgId;
            this.ToolNotPresentMsgId = firmwareTool.ToolNotPresentMsgId;
            this.FirmwareUpdateAvailableMsgId = firmwareTool.FirmwareUpdateAvailableMsgId;
            this.LaunchMessageId = firmwareTool.LaunchMessageId;

            // Builds new entries holding the same DsaId and Status, so this tool's list does not
            // share entry objects with the source tool.
            foreach (var os in firmwareTool.SupportedOses)
            {
                SsdFirmwareToolOs toolOs = new SsdFirmwareToolOs
                {
                    DsaId = os.DsaId,
                    Status = os.Status
                };
                SupportedOses.Add(toolOs);
            }

            this.Version = version;
        }
    }

    public class SsdFirmwareToolOs
    {
        public String DsaId { get; set; }
        public SsdFirmwareToolStatus Status { get; set; }
    }

    public class SsdFirmwareTool
    {
        public String Name { get; set; }
        public String NameResourceId { get; set; }
        public Guid Guid { get; set; }
        public List<SsdFirmwareToolOs> SupportedOses { get; }
        public AdditionalUpdateMessages? EolToolPresentMsgId { get; set; }
        public AdditionalUpdateMessages ToolNotPresentMsgId { get; set; }
        public AdditionalUpdateMessages FirmwareUpdateAvailableMsgId { get; set; }
        public LaunchMessages LaunchMessageId { get; set; }


        public SsdFirmwareTool()
        {
            SupportedOses = new List<SsdFirmwareToolOs>();
        }

        /// <summary>
        /// True only when some entry has the machine's DsaId and Active status; an empty
        /// SupportedOses list gives false.
        /// </summary>
        public Boolean IsActive(Intel.DSA.CrossCommonCore.Models.OsDetails computerDsaOperatingSystem)
        {
            return this.SupportedOses.Any(os => computerDsaOperatingSystem.DsaId == os.DsaId && os.Status == SsdFirmwareToolStatus.Active);
        }
    }

    public class DetectedIntelSsd : DetectedSsd
    {
        public Device Device { get; set; }

        public String AvailableFirmwareVersion { get; set; }

        public Boolean IsIntelOem { get; set; }
        public String Platform { get; set; }

        internal List<String> SupportedFirmwareUpdates { get; set; }

        /// <summary>
        /// Null means unknown because a version is missing. Any case-insensitive difference counts
        /// as out of date, whichever string is newer, so installed "1.10" against available "1.2"
        /// also gives true.
        /// </summary>
        public Boolean? IsFirmwareOutOfDate()
        {
            if (AvailableFirmwareVersion != null && InstalledFirmwareVersion != null)
                return !InstalledFirmwareVersion.Equals(AvailableFirmwareVersion, StringComparison.OrdinalIgnoreCase);

            return null;
        }

        /// <summary>
        /// Copies the name, installed firmware, path and serial; every other property starts at its
        /// default.
        /// </summary>
        public DetectedIntelSsd(DetectedSsd detectedSsd)
        {
            this.DeviceName = detectedSsd.DeviceName;
            this.InstalledFirmwareVersion = detectedSsd.InstalledFirmwareVersion;
            this.DevicePath = detectedSsd.DevicePath;
            this.SerialNumber = detectedSsd.SerialNumber;
        }
    }

    /// <summary>
    /// One entry maps each version in FromVersions to ToVersion for the module and configuration
    /// given by ModuleName and ConfigId.
    /// </summary>
    public class FirmwareMap
    {
        public List<String> FromVersions { get; set; }
        public String ToVersion { get; set; }
        public String ModuleName { get; set; }
        public String ConfigId { get; set; }

        public FirmwareMap()
        {
            FromVersions = new List<String>();
        }
    }

    public class SsdDriveFirmwareData
    {
        /// <summary>
        /// Keyed by module name upper-cased with the invariant culture; each list keeps maps in the
        /// order they were added.
        /// </summary>
        readonly Dictionary<String, List<FirmwareMap>> _data;

        /// <summary>
        /// The first call for a module stores a copy of the caller's list; later calls append to
        /// it, so duplicate ConfigIds can build up and only the first of them is found by lookups.
        /// </summary>
        public void AddMaps(String moduleName, List<FirmwareMap> maps)
        {
            var key = moduleName.ToUpperInvariant();
            if (_data.ContainsKey(key))
            {
                _data[key].AddRange(maps);
                return;
            }
            _data.Add(key, new List<FirmwareMap>(maps));
        }

        public void AddMap(String moduleName, FirmwareMap map)
        {
            AddMaps(moduleName, new List<FirmwareMap>{map});
        }

        /// <summary>
        /// Returns ToVersion when currentVersion is one of the map's FromVersions or already equals
        /// ToVersion. Otherwise, or when the module or config is unknown, it returns null. With
        /// FromVersions {"1.0","1.1"} and ToVersion "2.0", "1.1" and "2.0" both give "2.0" and
        /// "0.9" gives null.
        /// </summary>
        public String GetLatestVersion(String moduleName, String configId, String currentVersion)
        {
            var moduleKey = moduleName.ToUpperInvariant();
            if (!_data.ContainsKey(moduleKey))
                return null;

            // String.Equals matches a null ConfigId only against a map whose ConfigId is also
            // null.
            var map = _data[moduleKey].Find(m => String.Equals(m.ConfigId, configId, StringComparison.OrdinalIgnoreCase));
            if (map == null)
                return null;

            if (map.FromVersions.Any(v => v.Equals(currentVersion, StringComparison.OrdinalIgnoreCase)) ||
                map.ToVersion.Equals(currentVersion, StringComparison.OrdinalIgnoreCase))
                return map.ToVersion;

            return null;
        }

        /// <summary>
        /// Drives are tried in collection order and the first one that yields a version wins.
        /// foundSsdDrive is that drive, or null when none matches.
        /// </summary>
        public String GetLatestVersion(ReadOnlyCollection<SsdDrive> ssdDrives, String currentVersion, out SsdDrive foundSsdDrive)
        {
            foundSsdDrive = null;
            foreach (var driveItem in ssdDrives)
            {
                var driveVersion = GetLatestVersion(driveItem.ProductModuleName, driveItem.ConfigId, currentVersion);
                if (driveVersion != null)
                {
                    foundSsdDrive = driveItem;
                    return driveVersion;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns display lines: a header followed by one "from =&gt; to" line for each source
        /// version. For module "M1", config "C1", FromVersions {"1.0","1.1"} and ToVersion "2.0",
        /// the result is "Module: M1, Config: C1", "1.0 =&gt; 2.0", "1.1 =&gt; 2.0". A missing
        /// module or map gives a single message line.
        /// </summary>
        internal List<string> GetSupportedUpdates(string moduleName, string configId)
        {
            var moduleKey = moduleName.ToUpperInvariant();
            if (!_data.ContainsKey(moduleKey))
                return new List<string> { "No updates found in configuration data for this drive. Module: " + moduleName + ", Config: " + (configId ?? "N/A") };

            var maps = _data[moduleKey];
            FirmwareMap map;
            // Unlike GetLatestVersion, a null configId here takes the module's first map instead
            // of looking for a null ConfigId.
            if (configId != null)
            {
                map = maps.Find(m => configId.Equals(m.ConfigId, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                map = maps.FirstOrDefault();
            }

            if (map == null)
                return new List<string> { "No updates found in configuration data for this drive. Module: " + moduleName + ", Config: " + (configId ?? "N/A") };

            List<string> updates = new List<string>(map.FromVersions.Count + 1);
            updates.Add("Module: " + moduleName + ", Config: " + (configId ?? "N/A"));
            foreach (String fromVersion in map.FromVersions)
            {
                updates.Add(fromVersion + " => " + map.ToVersion);
            }

            return updates;
        }

        /// <summary>
        /// Joins each drive's lines in collection order, including the message line for drives that
        /// have no data.
        /// </summary>
        internal List<string> GetSupportedUpdates(ReadOnlyCollection<SsdDrive> ssdDrives)
        {
            List<String> result = new List<string>();
            foreach (var driveItem in ssdDrives)
            {
                result.AddRange(GetSupportedUpdates(driveItem.ProductModuleName, driveItem.ConfigId));
            }

            return result;
        }

        public SsdDriveFirmwareData()
        {
            _data = new Dictionary<String, List<FirmwareMap>>();
        }
    }

    public class SsdDriveData
    {
        /// <summary>
        /// Keyed by model upper-cased with the invariant culture; each list holds every
        /// configuration of that model.
        /// </summary>
        readonly Dictionary<String, List<SsdDrive>> _data;

        public void AddDrive(SsdDrive drive)
        {
            var modelKey = drive.Model.ToUpperInvariant();
            if (_data.ContainsKey(modelKey))
            {
                var drivesForModel = _data[modelKey];
                var modelDrive = drivesForModel.FirstOrDefault(d => d.ConfigId == drive.ConfigId);
                // Only a second drive with the same ConfigId (case-sensitive) that differs in some
                // other field throws. A drive equal field by field passes this check and is
                // appended.
                if (modelDrive != null && drive != modelDrive)
                {
                    throw new Exception("Cannot distinguish between " + modelDrive.Model + "." + modelDrive.ConfigId + " and " + drive.Model + "." + drive.ConfigId);
                }
                    
                drivesForModel.Add(drive);
                return;
            }
            _data.Add(modelKey, new List<SsdDrive> { drive });
        }

        /// <summary>
        /// Null for a null or unknown model. Otherwise it returns a read-only view over the stored
        /// list, so drives added later for that model show through it.
        /// </summary>
        public ReadOnlyCollection<SsdDrive> GetDrives(String model)
        {
            if (model == null)
                return null;
            var modelKey = model.ToUpperInvariant();
            if (!_data.ContainsKey(modelKey))
                return null;
            return new ReadOnlyCollection<SsdDrive>(_data[modelKey]);
        }

        public SsdDriveData()
        {
            _data = new Dictionary<String, List<SsdDrive>>();
        }
    }

    public class SsdDrive : IEquatable<SsdDrive>
    {
        public String ConfigId { get; set; }
        public String ModelMarketingName { get; set; }
        public String Model { get; set; }
        public String ProductModuleName { get; set; }
        public String Oem { get; set; }

        /// <summary>
        /// A null Oem counts as empty and gives false; only "Generic", in any case, gives true.
        /// </summary>
        public Boolean IsIntelOem()
        {
            return (Oem ?? "").Equals("Generic", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compares all five fields ordinally and case-sensitively, which matches the hash below.
        /// </summary>
        public Boolean Equals(SsdDrive drive)
        {
            if (drive == null)
                return false;

            return ConfigId == drive.ConfigId &&
                   ModelMarketingName == drive.ModelMarketingName &&
                   Model == drive.Model &&
                   ProductModuleName == drive.ProductModuleName &&
                   Oem == drive.Oem;
        }
        
        public override Boolean Equals(Object obj)
        {
            if (obj == null)
                return false;

            SsdDrive drive = obj as SsdDrive;
            if (drive == null)
                return false;

            return Equals(drive);
        }

        /// <summary>
        /// Null fields are skipped and unchecked lets the arithmetic wrap on overflow. With only
        /// ConfigId set, the hash is 17 * 23 plus the ConfigId's hash.
        /// </summary>
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                if (ConfigId != null)
                    hash = hash * 23 + ConfigId.GetHashCode();
                if (ModelMarketingName != null)
                    hash = hash * 23 + ModelMarketingName.GetHashCode();
                if (Model != null)
                    hash = hash * 23 + Model.GetHashCode();
                if (ProductModuleName != null)
                    hash = hash * 23 + ProductModuleName.GetHashCode();
                if (Oem != null)
                    hash = hash * 23 + Oem.GetHashCode();
                return hash;
            }
        }

        public static Boolean operator ==(SsdDrive drive1, SsdDrive drive2)
        {
            // The casts to object avoid calling this operator again. Two nulls compare equal, and
            // a single null compares unequal.
            if ((object)drive1 == null || (object)drive2 == null)
                return Object.Equals(drive1, drive2);

            return drive1.Equals(drive2);
        }

        public static Boolean operator !=(SsdDrive drive1, SsdDrive drive2)
        {
            if ((object)drive1 == null || (object)drive2 == null)
                return !Object.Equals(drive1, drive2);

            return !drive1.Equals(drive2);
        }
    }

}
