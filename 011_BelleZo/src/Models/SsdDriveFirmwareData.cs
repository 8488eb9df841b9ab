/*
 * Stores firmware upgrade rules per module name, keyed upper-case so lookups ignore case.
 * GetLatestVersion checks whether the installed firmware is covered by a rule and, if so, returns
 * the target version. The list overloads try each candidate drive in turn. GetSupportedUpdates
 * turns rules into readable lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelleZo.Models
{
    public class SsdDriveFirmwareData
    {
        private readonly Dictionary<string, List<FirmwareMap>> _data;

        public void AddMaps(string moduleName, List<FirmwareMap> maps)
        {
            var upperCaseModuleName = moduleName.ToUpperInvariant();
            // If the module already exists, its current list is kept and the new maps are dropped,
            // not merged.
            if (_data.ContainsKey(upperCaseModuleName))
                return;

            _data.Add(upperCaseModuleName, maps);
        }

        public void AddMap(string moduleName, FirmwareMap map)
        {
            var upperCaseModuleName = moduleName.ToUpperInvariant();
            if (_data.ContainsKey(upperCaseModuleName))
            {
                _data[upperCaseModuleName].Add(map);
                return;
            }

            this.AddMaps(moduleName, new List<FirmwareMap>() { map });
        }

        public string GetLatestVersion(string moduleName, string configId, string currentVersion)
        {
            var upperCaseModuleName = moduleName.ToUpperInvariant();
            if (!_data.ContainsKey(upperCaseModuleName))
                return null;

            // Picks the first rule whose config id matches the given one, ignoring case; null
            // matches only null.
            var firmwareMap = _data[upperCaseModuleName].Find(m =>
                (m.ConfigId == null && configId == null) || string.Equals(m.ConfigId, configId, StringComparison.OrdinalIgnoreCase));

            if (firmwareMap == null)
                return null;

            // Example: with FromVersions ["A1","A2"] and ToVersion "B1", a current version of "a2"
            // or "B1" returns "B1", while "A0" returns null. So null means this rule does not
            // cover the drive.
            if (firmwareMap.FromVersions.Any(v => v.Equals(currentVersion, StringComparison.OrdinalIgnoreCase)) ||
                firmwareMap.ToVersion.Equals(currentVersion, StringComparison.OrdinalIgnoreCase))
                return firmwareMap.ToVersion;

            return null;
        }

        public string GetLatestVersion(System.Collections.ObjectModel.ReadOnlyCollection<SsdDrive> ssdDrives, string currentVersion, out SsdDrive foundSsdDrive)
        {
            // Drives are tried in collection order and the first non-null result wins. If none
            // matches, foundSsdDrive stays null.
            foundSsdDrive = null;
            foreach (var ssdDrive in ssdDrives)
            {
                var latestVersion = this.GetLatestVersion(ssdDrive.ProductModuleName, ssdDrive.ConfigId, currentVersion);
                if (latestVersion != null)
                {
                    foundSsdDrive = ssdDrive;
                    return latestVersion;
                }
            }

            return null;
        }

        internal List<string> GetSupportedUpdates(string moduleName, string configId)
        {
            var upperCaseModuleName = moduleName.ToUpperInvariant();

            if (!_data.ContainsKey(upperCaseModuleName))
                return new List<string> { "No updates found in configuration data for this drive. Module: " + moduleName + ", Config: " + (configId ?? "N/A") };

            var firmwareMaps = _data[upperCaseModuleName];

            FirmwareMap firmwareMap;
            // With no config id, the first rule for the module is used. GetLatestVersion, by
            // contrast, needs a rule whose config id is null.
            if (configId != null)
            {
                firmwareMap = firmwareMaps.Find(m => string.Equals(m.ConfigId, configId, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                firmwareMap = firmwareMaps.FirstOrDefault();
            }

            if (firmwareMap == null)
                return new List<string> { "No updates found in configuration data for this drive. Module: " + moduleName + ", Config: " + (configId ?? "N/A") };

            // The capacity is one header line plus one "from => to" line per source version, so
            // two FromVersions give three lines.
            var newData = new List<string>(firmwareMap.FromVersions.Count + 1) { "Module: " + moduleName + ", Config: " + (configId ?? "N/A") };
            foreach (var fromVersion in firmwareMap.FromVersions)
            {
                newData.Add(fromVersion + " => " + firmwareMap.ToVersion);
            }

            return newData;
        }

        internal List<string> GetSupportedUpdates(System.Collections.ObjectModel.ReadOnlyCollection<SsdDrive> ssdDrives)
        {
            var supportedUpdates = new List<string>();
            // Lines for all candidates are concatenated, so headers and "No updates found" lines
            // can be mixed.
            foreach (var ssdDrive in ssdDrives)
            {
                supportedUpdates.AddRange(this.GetSupportedUpdates(ssdDrive.ProductModuleName, ssdDrive.ConfigId));
            }

            return supportedUpdates;
        }

        public SsdDriveFirmwareData()
        {
            this._data = new Dictionary<string, List<FirmwareMap>>();
        }
    }
}
