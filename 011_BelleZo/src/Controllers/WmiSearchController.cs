using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Models;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Searches Windows Management Instrumentation (WMI) for classes, instances and properties.
    /// Where WMI cannot be queried, the error is logged and the search finds nothing.
    /// </summary>
    public class WmiSearchController : LoggingBaseClass
    {
        /// <summary>
        /// Used whenever a namespace argument is null.
        /// </summary>
        private const string DEFAULT_NAMESPACE = "root\\CIMV2";

        /// <summary>
        /// Compared case-insensitively after trimming, e.g. " default STRING " counts as a
        /// placeholder.
        /// </summary>
        private static readonly string[] PlaceholderValues = { "To Be Filled By O.E.M.", "System manufacturer", "System Product Name", "Default string", "Not Applicable" };

        /// <summary>
        /// Gets or sets whether failed searches are left out of the log.
        /// </summary>
        public bool SuppressLogging { get; set; }

        /// <summary>
        /// A WMI namespace, e.g. root\CIMV2.
        /// </summary>
        public class WmiNamespace
        {
            public string Name { get; }

            public WmiNamespace(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// An instance of a WMI class, named by its relative path, e.g. Win32_BaseBoard.Tag="Base Board".
        /// </summary>
        public class WmiInstance
        {
            public string Name { get; }

            public WmiInstance(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// A property of a WMI instance.
        /// </summary>
        public class WmiProperty
        {
            public string Name { get; }
            public object Value { get; }

            public WmiProperty(string name, object value)
            {
                Name = name;
                Value = value;
            }
        }

        /// <summary>
        /// A WMI class with its instances, keyed by their names.
        /// </summary>
        public class WmiClass
        {
            public WmiNamespace Namespace { get; }
            public string Name { get; }
            public Dictionary<string, WmiInstance> Instances { get; } = new Dictionary<string, WmiInstance>();

            /// <summary>
            /// Reads the class and all its instances.
            /// </summary>
            public WmiClass(WmiNamespace wmiNamespace, string name) : this(wmiNamespace, name, instance => true, false)
            {
            }

            internal WmiClass(WmiNamespace wmiNamespace, string name, Func<ManagementBaseObject, bool> include, bool suppressLogging)
            {
                Namespace = wmiNamespace;
                Name = name;
                // A failed query yields a class with no instances, which looks the same as a class
                // that has none.
                foreach (var managementObject in Query(wmiNamespace.Name, $"SELECT * FROM {name}", suppressLogging) ?? new List<ManagementBaseObject>())
                {
                    if (include(managementObject))
                    {
                        // Instances are keyed by relative path, so the same path seen twice leaves
                        // one entry.
                        var instanceName = ((ManagementObject)managementObject).Path.RelativePath;
                        Instances[instanceName] = new WmiInstance(instanceName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a property of an instance.
        /// </summary>
        public WmiProperty SearchProperty(string wmiNamespace, string wmiClass, string wmiInstance, string wmiProperty)
        {
            try
            {
                // The instance argument is a WMI path such as Win32_BaseBoard.Tag="Base Board". An
                // unknown path makes Get throw, and the method returns null.
                using (var managementObject = new ManagementObject(new ManagementScope(wmiNamespace ?? DEFAULT_NAMESPACE), new ManagementPath(wmiInstance), null))
                {
                    managementObject.Get();
                    // The value is read before the object is disposed. A property the class lacks
                    // throws and gives null, while an unset property gives a WmiProperty whose
                    // Value is null.
                    return new WmiProperty(wmiProperty, managementObject[wmiProperty]);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, SuppressLogging);
                return null;
            }
        }

        /// <summary>
        /// Finds an instance of a class, or returns null.
        /// </summary>
        public WmiInstance SearchInstance(string wmiNamespace, string wmiClass, string wmiInstance)
        {
            try
            {
                using (var managementObject = new ManagementObject(new ManagementScope(wmiNamespace ?? DEFAULT_NAMESPACE), new ManagementPath(wmiInstance), null))
                {
                    managementObject.Get();
                    return new WmiInstance(managementObject.Path.RelativePath);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, SuppressLogging);
                return null;
            }
        }

        /// <summary>
        /// Reads a class with the instances whose property matches the filter (all instances if no filter property is given).
        /// </summary>
        public WmiClass SearchClassWithInstanceFilter(string wmiNamespace, string wmiClass, string filterProperty, string filterValue, SystemGatherNodeFilterMatch filterMatch)
        {
            return new WmiClass(new WmiNamespace(wmiNamespace ?? DEFAULT_NAMESPACE), wmiClass, instance =>
            {
                // A null, empty or whitespace filter property keeps every instance.
                if (string.IsNullOrWhiteSpace(filterProperty))
                {
                    return true;
                }
                // A missing value counts as "". With Contains and a null filter value every
                // instance matches, because IndexOf("") is 0.
                var value = instance[filterProperty]?.ToString() ?? string.Empty;
                return filterMatch == SystemGatherNodeFilterMatch.Contains
                    ? value.IndexOf(filterValue ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0
                    : string.Equals(value, filterValue, StringComparison.OrdinalIgnoreCase);
            }, SuppressLogging);
        }

        /// <summary>
        /// Runs a WMI query (e.g. ASSOCIATORS OF ...) and returns the instances found, or null if it fails.
        /// </summary>
        public List<WmiInstance> ExecuteWmiQuery(string wmiNamespace, string query)
        {
            // Null means the query failed, and an empty list means it found nothing.
            return Query(wmiNamespace ?? DEFAULT_NAMESPACE, query, SuppressLogging)?.Select(instance => new WmiInstance(((ManagementObject)instance).Path.RelativePath)).ToList();
        }

        /// <summary>
        /// Reads a property of the signed driver (Win32_PnPSignedDriver) of a device, or returns null.
        /// </summary>
        public string GetDriverProperty(string pnpDeviceId, WmiDriverProperty wmiDriverProperty)
        {
            if (string.IsNullOrWhiteSpace(pnpDeviceId) || wmiDriverProperty == WmiDriverProperty.Unknown)
            {
                return null;
            }
            // DeviceLocation maps to the WMI property "Location". Every other value's name is used
            // as the property name as it stands.
            var property = wmiDriverProperty == WmiDriverProperty.DeviceLocation ? "Location" : wmiDriverProperty.ToString();
            // WQL string escaping: backslashes are doubled before quotes are escaped, so the
            // backslash added before a quote is not doubled. For example, PCI\VEN_1 becomes
            // PCI\\VEN_1.
            var drivers = Query(DEFAULT_NAMESPACE, $"SELECT * FROM Win32_PnPSignedDriver WHERE DeviceID = '{pnpDeviceId.Replace("\\", "\\\\").Replace("'", "\\'")}'", SuppressLogging);
            // Only the first matching driver is read. The result is null if the query failed,
            // found nothing, or the property has no value.
            return drivers?.FirstOrDefault()?[property]?.ToString();
        }

        /// <summary>
        /// Returns the Win32_ComputerSystem / Win32_BaseBoard value trimmed, or empty if it is missing or an OEM placeholder.
        /// </summary>
        public string FixComputerSystemValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || PlaceholderValues.Any(placeholder => placeholder.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                return string.Empty;
            }
            return value.Trim();
        }

        private static List<ManagementBaseObject> Query(string wmiNamespace, string query, bool suppressLogging)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(wmiNamespace, query))
                {
                    // ToList reads all results before the searcher is disposed.
                    return searcher.Get().Cast<ManagementBaseObject>().ToList();
                }
            }
            catch (Exception ex)
            {
                LogError(ex, suppressLogging, query);
                return null;
            }
        }

        /// <summary>
        /// For a failed query, data carries the query text; otherwise it is empty.
        /// </summary>
        private static void LogError(Exception ex, bool suppressLogging, string data = "")
        {
            if (!suppressLogging)
            {
                Logging.TraceError(ex, data, typeof(WmiSearchController));
            }
        }
    }
}
