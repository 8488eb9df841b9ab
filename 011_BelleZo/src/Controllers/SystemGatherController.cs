/*
 * Loads a tree of report nodes from an XML file, expands it against live WMI data, and answers
 * each node's queries with display strings. LoadFromXmlFile builds a new tree, and
 * ParseXmlDocument, ParseNodeXml and ParseQueryXml fill the nodes and their name and value
 * queries. Normalize then clones WMI class placeholders once per instance and pushes category,
 * class and instance down to children. ExecuteQuery runs afterwards, per node and query: it
 * fetches a raw value from resources, WMI or the registry, applies the query's conversion, falls
 * back to a default resource string and passes the result through FixSymbols. Most WMI queries
 * depend on the node's WmiInstance, which exists only after load and normalization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CrossCommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models;

using Microsoft.Win32;

using BelleZo.Helpers;
using BelleZo.Interfaces;
using BelleZo.Models;
using BelleZo.Resources;
using SystemGatherNodeCategory = BelleZo.Models.SystemReportCategory;

namespace BelleZo.Controllers
{
    //----------------------------------------------------------------------
    // This is specifically setup for additional business logic in SystemReport.cs
    // Keep the business logic in SystemReport.cs minimal when feasible to keep
    // interface logic separated from the business logic and thus more flexible.
    //----------------------------------------------------------------------
    public class SystemGatherController : LoggingBaseClass
    {
        /// <summary>
        /// Supplies the BIOS version used by the IntelBios conversion in ExecuteQuery; no other
        /// code here reads it.
        /// </summary>
        private readonly ISystemInformation _systemInformation;
        /// <summary>
        /// Optional id passed to _systemInformation for that BIOS lookup. When it is null, that
        /// conversion always yields null, which can then fall back to the query's
        /// DefaultResourceKey.
        /// </summary>
        private readonly uint? _intelSystemId = null;
        /// <summary>
        /// Reads string and bool attributes from XML nodes straight into node and query fields
        /// through out parameters during parsing.
        /// </summary>
        private readonly XmlController _xmlController;
        /// <summary>
        /// One WMI helper shared by expansion at load time and by query execution. Normalize
        /// switches its logging off for the whole expansion pass and back on afterwards.
        /// </summary>
        private readonly WmiSearchController _wmiSearch;

        /// <summary>
        /// Holds the tree built by the last LoadFromXmlFile call. Each load replaces it with a new
        /// instance before parsing, so a failed load leaves whatever was parsed before the failure,
        /// not the previous tree.
        /// </summary>
        public SystemGather SystemGather { get; private set; }

        /// <summary>
        /// Display value that marks the one browser entry whose name gets a version appended by
        /// GetRegistryInternetExplorerVersion.
        /// </summary>
        const string INTERNET_EXPLORER_VALUE = "Internet Explorer";

        /// <summary>
        /// Only stores dependencies; no XML is read here, and SystemGather stays unset until
        /// LoadFromXmlFile runs.
        /// </summary>
        public SystemGatherController(ISystemInformation systemInformation, uint? intelSystemId)
        {
            _xmlController = new XmlController();
            _systemInformation = systemInformation;
            _wmiSearch = new WmiSearchController();
            _intelSystemId = intelSystemId;
        }

        /// <summary>
        /// Passes an absolute path under the application base directory. The other overload
        /// combines it with the base directory again, and Path.Combine returns a rooted second
        /// argument unchanged, so both relative and absolute names work there.
        /// </summary>
        public bool LoadFromXmlFile(uint telemetrySessionId)
        {
            return LoadFromXmlFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemGather.xml"), telemetrySessionId);
        }

        public bool LoadFromXmlFile(string fileName, uint telemetrySessionId)
        {
            TraceMethodStart("fileName: " + fileName, "LoadFromXmlFile");
            bool result = false;

            // A new tree is created on every call, so loading twice does not append to the earlier
            // tree.
            SystemGather = new SystemGather();

            XmlDocument xmlDocument = new XmlDocument();
            // Relative names resolve against the application base directory, not the current
            // working directory; "SystemGather.xml" becomes that directory plus the file name.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            try
            {
                xmlDocument.Load(filePath);
                // Normalization runs only when parsing reports success, meaning at least one
                // top-level Node parsed without error. Otherwise the tree is left unexpanded and
                // false is returned.
                if (ParseXmlDocument(xmlDocument, telemetrySessionId))
                {
                    // Must follow parsing, because expansion and property propagation walk the
                    // finished tree and search WMI for the configured classes.
                    Normalize();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "LoadFromXmlFile");

                // Any exception from loading, parsing or normalization ends up here. It is logged
                // and recorded as a handled-exception telemetry event for the given session, and
                // the method returns false instead of throwing.
                Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails = new Dictionary<TelemetryEventDetail, BaseDetailValue>()
                {
                    { TelemetryEventDetail.TelemetryEventDetail_TypeOfHandledException, new TelemetryStringValue(ex.GetType().ToString()) },
                    { TelemetryEventDetail.TelemetryEventDetail_KindOfHandledException, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.TelemetryHandledExceptionKindEnum_SystemGatherControllerLoadFromXmlFile) },
                };

                Telemetry.RecordEvent(telemetrySessionId, TelemetryEvent.TelemetryEvent_HandledException, eventDetails);

                result = false;
            }

            TraceMethodEnd(result, "LoadFromXmlFile");
            return result;
        }

        /// <summary>
        /// Works in three stages: fetch a raw string by query type, convert it by query.Conversion
        /// when it is not blank, then fall back to DefaultResourceKey if it is still blank and pass
        /// it through FixSymbols. The Resources, .NET version and browser types return straight
        /// from the first switch, so they skip conversion, the default fallback and FixSymbols. The
        /// WMI property types read node.WmiInstance; WmiComputerSystem ignores the node.
        /// </summary>
        public string ExecuteQuery(SystemGatherNode node, SystemGatherQuery query)
        {
            string result = null;

            switch (query.Type)
            {
                case SystemGatherQueryType.Resources:
                    // Returns the localized resource text directly, with the English text appended
                    // in parentheses when the two differ.
                    return ExecuteResourcesQuery(query.ResourceKey);

                case SystemGatherQueryType.RegistryDotNetFrameworkVersions:
                    return GetRegistryDotNetFrameworkVersions();

                case SystemGatherQueryType.RegistryDefaultInternetBrowser:
                    return GetRegistryDefaultInternetBrowser();

                case SystemGatherQueryType.RegistryInstalledInternetBrowsers:
                    return GetRegistryInstalledInternetBrowsers();

                case SystemGatherQueryType.WmiProperty:
                    // Without an instance there is nothing to query. The result stays null and may
                    // be replaced by the default resource below.
                    if (node.WmiInstance != null)
                    {
                        result = ExecuteWmiPropertyQuery(node.WmiNamespace, node.WmiClass, node.WmiInstance, query.WmiProperty);
                    }
                    break;

                case SystemGatherQueryType.WmiDriverProperty:
                    if (node.WmiInstance != null)
                    {
                        // Two steps: the node's own property named by query.WmiProperty is read as
                        // a device id, then the helper looks up the requested driver property for
                        // that id.
                        var pnpDeviceId = ExecuteWmiPropertyQuery(node.WmiNamespace, node.WmiClass, node.WmiInstance, query.WmiProperty);
                        result = _wmiSearch.GetDriverProperty(pnpDeviceId, query.WmiDriverProperty);
                    }
                    break;

                case SystemGatherQueryType.WmiProperties:
                    // Needs both an instance and a non-blank comma-separated property list.
                    // query.Format is filled with the values in list order, so "{0} ({1})" with
                    // "Name,Version" puts the Name value first and the Version value in
                    // parentheses.
                    if (node.WmiInstance != null && !string.IsNullOrWhiteSpace(query.WmiProperties))
                    {
                        // Entries are not trimmed, so the list must not contain spaces after its
                        // commas.
                        string[] wmiProperties = query.WmiProperties.Split(',');
                        object[] queryResults = new object[wmiProperties.Length];
                        bool hasError = false;
                        for (int i = 0; i < wmiProperties.Length; i++)
                        {
                            queryResults[i] = ExecuteWmiPropertyQuery(node.WmiNamespace, node.WmiClass, node.WmiInstance, wmiProperties[i]);
                            // A blank value for any single property marks the whole composite as
                            // failed, instead of formatting a partial string.
                            hasError |= string.IsNullOrWhiteSpace((string)queryResults[i]);
                        }
                        // Formatting happens here, which is why the default conversion branch
                        // below skips query.Format for this type.
                        result = hasError ? null : string.Format(query.Format, queryResults);
                    }
                    break;

                case SystemGatherQueryType.WmiComputerSystem:
                    // Always reads the first instance of the computer-system and baseboard classes
                    // in the root\CIMV2 namespace, whatever node is passed.
                    var wmiNamespace = new WmiSearchController.WmiNamespace("root\\CIMV2");
                    var computerSystemClass = new WmiSearchController.WmiClass(wmiNamespace, "Win32_ComputerSystem");
                    var baseboardClass = new WmiSearchController.WmiClass(wmiNamespace, "Win32_BaseBoard");

                    // Computer-system Manufacturer and Model are preferred; baseboard Manufacturer
                    // and Product are the fallbacks when those come back blank.
                    var manufacturer1Query = ExecuteWmiPropertyQuery(wmiNamespace.Name, computerSystemClass.Name, computerSystemClass.Instances.FirstOrDefault().Key, "Manufacturer");
                    var model1Query = ExecuteWmiPropertyQuery(wmiNamespace.Name, computerSystemClass.Name, computerSystemClass.Instances.FirstOrDefault().Key, "Model");
                    var manufacturer2Query = ExecuteWmiPropertyQuery(wmiNamespace.Name, baseboardClass.Name, baseboardClass.Instances.FirstOrDefault().Key, "Manufacturer");
                    var model2Query = ExecuteWmiPropertyQuery(wmiNamespace.Name, baseboardClass.Name, baseboardClass.Instances.FirstOrDefault().Key, "Product");

                    // Fixing happens before the blank checks, so the fallbacks below test the
                    // fixed values, not the raw ones.
                    manufacturer1Query = _wmiSearch.FixComputerSystemValue(manufacturer1Query);
                    model1Query = _wmiSearch.FixComputerSystemValue(model1Query);
                    manufacturer2Query = _wmiSearch.FixComputerSystemValue(manufacturer2Query);
                    model2Query = _wmiSearch.FixComputerSystemValue(model2Query);

                    if (string.IsNullOrWhiteSpace(manufacturer1Query))
                    {
                        manufacturer1Query = manufacturer2Query;
                    }
                    if (string.IsNullOrWhiteSpace(model1Query))
                    {
                        model1Query = model2Query;
                    }
                    // Drops the manufacturer when the model already contains it, so the name is
                    // not doubled: manufacturer "Acme" with model "Acme Box 5" gives "Acme Box 5",
                    // and model "Box 5" also gives "Acme Box 5".
                    if (model1Query.Contains(manufacturer1Query)) // Is Manufacturer already part of the Model?
                    {
                        manufacturer1Query = string.Empty;
                    }

                    // Trim removes the joining space when the manufacturer was cleared or was
                    // blank.
                    result = (manufacturer1Query + " " + model1Query).Trim();
                    break;

                case SystemGatherQueryType.RegistryValue:
                    // Reads from the local-machine hive; a failed read comes back as null.
                    result = ExecuteRegistryValueQuery(query.RegistryKey, query.RegistryValue);
                    break;
            }

            // Conversions run only on a non-blank raw value, so a missing value goes straight to
            // the default-resource fallback.
            if (!string.IsNullOrWhiteSpace(result))
            {
                switch (query.Conversion)
                {
                    // Treats the value as a hexadecimal locale id and replaces it with that
                    // culture's display name. Text that cannot be parsed becomes null.
                    case SystemGatherQueryValueConversionType.Culture:
                        result = FormatWmiPropertyValueAsCulture(result);
                        break;

                    // Exact gigabytes without the rounding offset, then formatted with
                    // query.Format, which string.Format requires to be non-null. A parse failure
                    // yields 0, which is formatted rather than left blank.
                    case SystemGatherQueryValueConversionType.BytesToGbs:
                        result = string.Format(query.Format, FormatWmiPropertyValueAsGigabytesFromBytes(result, false));
                        break;

                    // Same as above but with 0.5 added: 17179869184 bytes becomes 16 + 0.5 = 16.5
                    // before query.Format is applied.
                    case SystemGatherQueryValueConversionType.BytesToGbsRound:
                        result = string.Format(query.Format, FormatWmiPropertyValueAsGigabytesFromBytes(result));
                        break;

                    // Kilobyte input with a 0.05 offset: 16777216 KB gives 16 + 0.05 = 16.05
                    // before formatting.
                    case SystemGatherQueryValueConversionType.KbsToGbs:
                        result = string.Format(query.Format, FormatWmiPropertyValueAsGigabytesFromKilobytes(result));
                        break;

                    // Megabyte input with no offset: 8192 MB gives 8.
                    case SystemGatherQueryValueConversionType.MbsToGbs:
                        result = string.Format(query.Format, FormatWmiPropertyValueAsGigabytesFromMegabytes(result));
                        break;

                    // Takes the leading yyyymmdd digits of a WMI date string and renders them as a
                    // short date in the current culture.
                    case SystemGatherQueryValueConversionType.FixedWidthDate:
                        result = FormatWmiDatePropertyValue(result);
                        break;

                    // Only "0" and "1" map to the Off and On resources; any other value passes
                    // through unchanged.
                    case SystemGatherQueryValueConversionType.OnOff:
                        switch (result)
                        {
                            case "0": result = ExecuteResourcesQuery("Off"); break;
                            case "1": result = ExecuteResourcesQuery("On"); break;
                        }
                        break;

                    case SystemGatherQueryValueConversionType.DeviceAvailability:
                        result = FormatWmiDeviceAvailabilityPropertyValue(result);
                        break;

                    // Codes 0 through 31 each have their own resource key, so "22" looks up
                    // "ConfigManagerErrorCode22". Anything else, including negative or zero-padded
                    // text such as "07", maps to the Unknown key.
                    case SystemGatherQueryValueConversionType.ConfigManagerErrorCode:
                        switch (result)
                        {
                            case "0": case "1": case "2": case "3": case "4": case "5": case "6": case "7": case "8": case "9":
                            case "10": case "11": case "12": case "13": case "14": case "15": case "16": case "17": case "18":
                            case "19": case "20": case "21": case "22": case "23": case "24": case "25": case "26": case "27":
                            case "28": case "29": case "30": case "31":
                                result = ExecuteResourcesQuery("ConfigManagerErrorCode" + result);
                                break;

                            default:
                                result = ExecuteResourcesQuery("ConfigManagerErrorCodeUnknown");
                                break;
                        }
                        break;

                    // Only the listed codes have resource keys, built as "ProcessorArchitecture"
                    // plus the code. Others, such as "4" or "5", use the Unknown key.
                    case SystemGatherQueryValueConversionType.ProcessorArchitecture:
                        switch (result)
                        {
                            case "0": case "1": case "2": case "3": case "6": case "9":
                                result = ExecuteResourcesQuery("ProcessorArchitecture" + result);
                                break;

                            default:
                                result = ExecuteResourcesQuery("ProcessorArchitectureUnknown");
                                break;
                        }
                        break;
                    
                    // Parses the value as hexadecimal and keeps the first byte BitConverter
                    // produces, which on little-endian machines is the lowest byte. That byte is
                    // printed in decimal with a point after its first digit: "0C" parses to 12 and
                    // becomes "1.2", while 5 becomes "5.".
                    case SystemGatherQueryValueConversionType.ProcessorVoltage:
                        ulong voltageCaps;
                        // Text that is not valid hexadecimal keeps its raw value.
                        if (ulong.TryParse(result, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out voltageCaps))
                        {
                            byte[] bytes = BitConverter.GetBytes(voltageCaps);
                            if (bytes.Length == 8 /* ulong */)
                            {
                                result = bytes[0].ToString().Insert(1, ".");
                            }
                        }
                        break;

                    case SystemGatherQueryValueConversionType.ProcessorId:
                        // Only a 16-character value is shortened, to "0x" plus its last five
                        // characters: "0123456789ABCDEF" becomes "0xBCDEF". Other lengths pass
                        // through unchanged.
                        if (result.Length == 16)
                        {
                            result = "0x" + result.Substring(11);
                        }
                        break;

                    // Values 1 through 8 map to "SystemType" plus the value; everything else,
                    // including 0, uses the Unspecified key.
                    case SystemGatherQueryValueConversionType.SystemType:
                        switch (result)
                        {
                            case "1": case "2": case "3": case "4": case "5": case "6": case "7": case "8":
                                result = ExecuteResourcesQuery("SystemType" + result);
                                break;

                            default:
                                result = ExecuteResourcesQuery("SystemTypeUnspecified");
                                break;
                        }
                        break;

                    // Cuts the text just before the word SMBus, matched without regard to case:
                    // "Family SMBus Controller" finds the match at 7, keeps Substring(0, 6) and
                    // gives "Family".
                    case SystemGatherQueryValueConversionType.ChipsetName:
                        int smbusIndex = result.IndexOf("SMBus", StringComparison.OrdinalIgnoreCase);
                        // A match at index 0 is left alone, since there is nothing before it to
                        // keep.
                        if (smbusIndex > 0)
                        {
                            // smbusIndex - 1 also drops the character just before the match,
                            // normally the separating space; Trim removes any others.
                            result = result.Substring(0, smbusIndex - 1).Trim();
                        }
                        break;

                    case SystemGatherQueryValueConversionType.NucFix:
                        // Clears values that start with the prefix, compared case-sensitively in
                        // the invariant culture. The blank result can then fall back to
                        // DefaultResourceKey.
                        if (result.StartsWith("NUC", false, CultureInfo.InvariantCulture))
                            result = string.Empty;
                        break;

                    case SystemGatherQueryValueConversionType.IntelBios:
                        // Replaces the raw value with the version returned for this controller's
                        // system id; the raw value is used only in the log message.
                        if (_intelSystemId != null)
                        {
                            var intelBiosVersion =
                                _systemInformation.GetIntelSystemBiosVersion((uint)_intelSystemId);
                            // An empty result and the literal "UNKNOWN" both count as failure. The
                            // value becomes null, so DefaultResourceKey supplies the text if it is
                            // set.
                            if (!string.IsNullOrEmpty(intelBiosVersion) && intelBiosVersion != "UNKNOWN")
                            {
                                Logging.TraceInformation($"Intel BIOS version: converted {result} to {intelBiosVersion}",
                                    GetType(), nameof(ExecuteQuery));
                                result = intelBiosVersion;
                            }
                            else
                            {
                                Logging.TraceInformation($"Intel BIOS version conversion failed for {result}",
                                    GetType(), nameof(ExecuteQuery));
                                result = null;
                            }
                        }
                        else
                        {
                            // Without a system id the value is always discarded.
                            result = null;
                        }
                        break;

                    case SystemGatherQueryValueConversionType.Revision:
                        // Extracts the text after "REV_" up to the next backslash, or to the end
                        // if there is none: "ABC&REV_05\XYZ" gives "05", and "ABC&REV_05" also
                        // gives "05".
                        int idIndex = result.IndexOf("REV_", StringComparison.OrdinalIgnoreCase);
                        // A marker at index 0 is treated like no marker and yields null, because
                        // only an idIndex greater than 0 is accepted.
                        int slashIndex = idIndex <= 0 ? -1 : result.IndexOf("\\", idIndex, StringComparison.Ordinal);
                        // For "ABC&REV_05\XYZ", idIndex is 4 and slashIndex is 10, so the
                        // substring starts at 8 with length 10 - 4 - 4 = 2.
                        result = (idIndex <= 0) ? null : (slashIndex < 0) ?
                            result.Substring(idIndex + "REV_".Length).Trim() :
                            result.Substring(idIndex + "REV_".Length, slashIndex - idIndex - "REV_".Length).Trim();
                        break;

                    default:
                        // Any conversion not listed, including none, uses query.Format as a plain
                        // template: "{0} MHz" with "2400" gives "2400 MHz".
                        if (!string.IsNullOrWhiteSpace(query.Format) && query.Type != SystemGatherQueryType.WmiProperties)
                        {
                            result = string.Format(query.Format, result);
                        }
                        break;
                }
            }

            // Runs after conversion, so both a missing raw value and a conversion that produced
            // null or blank text fall back to this resource.
            if (string.IsNullOrWhiteSpace(result) && !string.IsNullOrWhiteSpace(query.DefaultResourceKey))
            {
                result = ExecuteResourcesQuery(query.DefaultResourceKey);
            }

            // Every path that reaches the end goes through FixSymbols, including text from the
            // default resource.
            result = CrossSolutionCommon.FixSymbols(result);

            return result;
        }

        //----------------------------------------------------------------------
        // Select resource string based on resourceKey
        //----------------------------------------------------------------------
        public static string ExecuteResourcesQuery(string resourceKey)
        {
            // Returns the resource in the current UI culture, with the en-US text added in
            // parentheses when it differs, e.g. "Aus (Off)". A key missing from both lookups gives
            // null twice; the two compare equal, so null is returned. The key itself comes back
            // only if the first lookup throws.
            TraceMethodStart(typeof(SystemGatherController), "resourceKey: " + resourceKey, "ExecuteResourcesQuery");

            // Fixed English culture used for the second lookup, which supplies the text in
            // parentheses.
            CultureInfo culture = new CultureInfo("en-US");

            string result = resourceKey;

            try
            {
                result = SystemReport.ResourceManager.GetString(resourceKey);
                string englishResult = SystemReport.ResourceManager.GetString(resourceKey, culture);

                // When the current UI culture already yields the English text, the two strings
                // match and no suffix is added.
                if (result != englishResult)
                {
                    result += " (" + englishResult + ")";
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, typeof(SystemGatherController), "ExecuteResourcesQuery");
            }

            TraceMethodEnd(typeof(SystemGatherController), result, "ExecuteResourcesQuery");
            return result;
        }

        //----------------------------------------------------------------------
        // DMTF yyyymmdd value to DirectMedia System Analyzer 01/01/2010 format
        // Handle DateTime.TryParse("20140621090000.000000-000");
        //----------------------------------------------------------------------
        public static string FormatWmiDatePropertyValue(string stringValue)
        {
            TraceMethodStart(typeof(SystemGatherController), "stringValue: " + stringValue, "FormatWmiDatePropertyValue");

            // Null, empty or blank input is returned as given.
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                // Values shorter than eight characters are returned unchanged.
                if (stringValue.Length >= 8)
                {
                    try
                    {
                        // Year, month and day come from characters 0–3, 4–5 and 6–7, so
                        // "20140621090000.000000-000" yields 21 June 2014 and the time part is
                        // ignored. Non-digit text or an impossible date such as month 13 throws,
                        // and the input is returned unchanged.
                        DateTime dateValue = new DateTime(int.Parse(stringValue.Substring(0, 4)),
                                                          int.Parse(stringValue.Substring(4, 2)),
                                                          int.Parse(stringValue.Substring(6, 2)));
                        // The output follows the current culture's short date pattern, so the same
                        // input can read differently on different machines.
                        stringValue = dateValue.ToShortDateString();
                    }
                    catch
                    {
                        // Ignore run-time errors for parsing this file type
                    }
                }

                TraceMethodEnd(typeof(SystemGatherController), stringValue ?? "", "FormatWmiDatePropertyValue");
                return stringValue;
            }

            TraceMethodEnd(typeof(SystemGatherController), stringValue ?? "", "FormatWmiDatePropertyValue");
            return stringValue;
        }

        //----------------------------------------------------------------------
        // Device availability values 3 - 5, 10, 13 - 15 and 17 are replaced with
        // "Normal Operation".  All other values are be displayed as 'Offline'.
        // Default:  "Offline" (see DSA-174729)
        //----------------------------------------------------------------------
        public static string FormatWmiDeviceAvailabilityPropertyValue(string stringValue)
        {
            TraceMethodStart(typeof(SystemGatherController), "stringValue: " + stringValue, "FormatWmiDeviceAvailabilityPropertyValue");

            // Blank input is returned unchanged. Other values are looked up as
            // "DeviceAvailability" plus the value, so "3" gives the DeviceAvailability3 resource.
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                switch (stringValue)
                {
                    // Only these eight codes have their own key; anything else, including text
                    // that is not a number, maps to the Offline resource.
                    case "3": case "4": case "5": case "10": case "13": case "14": case "15": case "17":
                        stringValue = ExecuteResourcesQuery("DeviceAvailability" + stringValue);
                        break;

                    default:
                        // Other values are be displayed as 'Offline'
                        stringValue = ExecuteResourcesQuery("DeviceAvailabilityOffline");
                        break;
                }
            }

            TraceMethodEnd(typeof(SystemGatherController), stringValue ?? "", "FormatWmiDeviceAvailabilityPropertyValue");
            return stringValue;
        }

        #region XML Reading...

        //----------------------------------------------------------------------
        // Parse elements from an XmlDocument (SystemGather.xml)
        //----------------------------------------------------------------------
        private bool ParseXmlDocument(XmlDocument xmlDocument, uint telemetrySessionId)
        {
            bool result = false;

            // Nodes are read from the first child of the document element, not from the document
            // element itself. If that first child is a comment or text, no Node elements are
            // found.
            var xmlNode = xmlDocument.DocumentElement?.FirstChild;  // SystemGather/RootNode/...

            // A missing root or first child means there is nothing to parse, and that is reported
            // as failure.
            if (xmlNode?.ChildNodes is null)
                return false;

            // Children that are not Node elements are skipped. The document succeeds if at least
            // one top-level Node parses without any error, even when others fail.
            foreach (XmlNode xmlChildNode in xmlNode.ChildNodes)
            {
                if (xmlChildNode.Name == "Node")
                {
                    if (ParseNodeXml(xmlChildNode, SystemGather.RootNode, telemetrySessionId))
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        //----------------------------------------------------------------------
        // Parse from Node element from an XmlDocument (SystemGather.xml)
        //----------------------------------------------------------------------
        private bool ParseNodeXml(XmlNode xmlNode, SystemGatherNode parentSystemGatherNode, uint telemetrySessionId)
        {
            bool result = true;

            // Null and non-Node entries count as success, so comments and whitespace inside a
            // Children element do not fail the parent.
            if (xmlNode == null)
                return true;

            if (xmlNode.Name != "Node")
                return true;

            try
            {
                // The fields below are set on the node returned by AddNewChildNode on the given
                // parent.
                SystemGatherNode systemGatherNode = parentSystemGatherNode.AddNewChildNode();
                systemGatherNode.Category = SystemReportHelper.CategoryFromString(xmlNode.Attributes?["Category"]?.Value);
                systemGatherNode.Type = SystemReportHelper.SystemGatherNodeTypeFromString(xmlNode.Attributes?["Type"]?.Value);
                // Class-instance nodes start as placeholders. ExpandNodes later clones them once
                // per WMI instance and marks the placeholder itself Expanded.
                if (systemGatherNode.Type == SystemGatherNodeType.WmiClassInstances)
                {
                    systemGatherNode.Placeholder = true;
                }
                // Enum attributes go through SystemReportHelper converters, which receive null
                // when the attribute is absent; the remaining attributes are read through
                // XmlController.
                _xmlController.ReadStringAttribute(xmlNode, "WmiClass", out systemGatherNode.WmiClass);
                _xmlController.ReadBoolAttribute(xmlNode, "Virtual", out systemGatherNode.Virtual);
                _xmlController.ReadBoolAttribute(xmlNode, "NameOnly", out systemGatherNode.NameOnly);
                systemGatherNode.WmiFilterType = SystemReportHelper.SystemGatherNodeWmiFilterTypeFromString(xmlNode.Attributes?["WmiFilterType"]?.Value);
                _xmlController.ReadStringAttribute(xmlNode, "FilterProperty", out systemGatherNode.FilterProperty);
                _xmlController.ReadStringAttribute(xmlNode, "FilterValue", out systemGatherNode.FilterValue);
                systemGatherNode.FilterMatch = SystemReportHelper.SystemGatherNodeFilterMatchFromString(xmlNode.Attributes?["FilterMatch"]?.Value);
                _xmlController.ReadBoolAttribute(xmlNode, "VariableValue", out systemGatherNode.VariableValue);
                _xmlController.ReadBoolAttribute(xmlNode, "ExcludeFromReport", out systemGatherNode.ExcludeFromReport);

                // Only NameQuery, ValueQuery and Children elements are read; others are ignored. A
                // failing child or query clears result, but parsing continues with the remaining
                // siblings.
                foreach (XmlNode childXmlNode in xmlNode.ChildNodes)  // SystemGather/RootNode/Node/...
                {
                    switch (childXmlNode.Name)
                    {
                        case "NameQuery":
                            if (!ParseQueryXml(childXmlNode, systemGatherNode.NameQuery, telemetrySessionId))
                                result = false; // Some reports may reasonability tolerate failures here
                            break;
                        case "ValueQuery":
                            if (!ParseQueryXml(childXmlNode, systemGatherNode.ValueQuery, telemetrySessionId))
                                result = false; // Some reports may reasonability tolerate failures here
                            break;
                        case "Children":
                            foreach (XmlNode grandchildXmlNode in childXmlNode.ChildNodes)
                            {
                                // Recursion builds the subtree depth first, and each grandchild
                                // Node becomes a child of the node just created.
                                if (!ParseNodeXml(grandchildXmlNode, systemGatherNode, telemetrySessionId))
                                    result = false; // Some reports may reasonability tolerate failures here
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops reading this node's remaining attributes and children. It is
                // logged and recorded in telemetry, and the node is marked failed without
                // rethrowing.
                Logging.TraceError(ex, GetType(), "ParseNodeXml");

                Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails = new Dictionary<TelemetryEventDetail, BaseDetailValue>()
                {
                    { TelemetryEventDetail.TelemetryEventDetail_TypeOfHandledException, new TelemetryStringValue(ex.GetType().ToString()) },
                    { TelemetryEventDetail.TelemetryEventDetail_KindOfHandledException, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.TelemetryHandledExceptionKindEnum_SystemGatherControllerParseNodeXml) },
                };

                Telemetry.RecordEvent(telemetrySessionId, TelemetryEvent.TelemetryEvent_HandledException, eventDetails);

                result = false;
            }

            return result;
        }

        //----------------------------------------------------------------------
        // Parse from NameQuery and ValueQuery elements from an XmlDocument (SystemGather.xml)
        //----------------------------------------------------------------------
        private bool ParseQueryXml(XmlNode queryXmlNode, SystemGatherQuery systemGatherQuery, uint telemetrySessionId)
        {
            // Returns true on every path, including after an exception, so query problems never
            // clear the caller's result.
            if (queryXmlNode == null || systemGatherQuery == null)
                return true; // Some reports may reasonability tolerate failures here

            try
            {
                // Fields are filled in place on the caller's query object, and absent attributes
                // reach the converters as null.
                systemGatherQuery.Type = SystemReportHelper.SystemGatherQueryTypeFromString(queryXmlNode.Attributes?["Type"]?.Value);
                _xmlController.ReadStringAttribute(queryXmlNode, "ResourceKey", out systemGatherQuery.ResourceKey);
                _xmlController.ReadStringAttribute(queryXmlNode, "WmiProperties", out systemGatherQuery.WmiProperties);
                _xmlController.ReadStringAttribute(queryXmlNode, "WmiProperty", out systemGatherQuery.WmiProperty);
                systemGatherQuery.WmiDriverProperty = SystemReportHelper.WmiDriverPropertyFromString(queryXmlNode.Attributes?["WmiDriverProperty"]?.Value);
                _xmlController.ReadStringAttribute(queryXmlNode, "RegistryKey", out systemGatherQuery.RegistryKey);
                _xmlController.ReadStringAttribute(queryXmlNode, "RegistryValue", out systemGatherQuery.RegistryValue);
                _xmlController.ReadStringAttribute(queryXmlNode, "Format", out systemGatherQuery.Format);
                systemGatherQuery.Conversion = SystemReportHelper.SystemGatherQueryValueConversionTypeFromString(queryXmlNode.Attributes?["Conversion"]?.Value);
                _xmlController.ReadStringAttribute(queryXmlNode, "DefaultResourceKey", out systemGatherQuery.DefaultResourceKey);
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "ParseQueryXml");

                Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails = new Dictionary<TelemetryEventDetail, BaseDetailValue>()
                {
                    { TelemetryEventDetail.TelemetryEventDetail_TypeOfHandledException, new TelemetryStringValue(ex.GetType().ToString()) },
                    { TelemetryEventDetail.TelemetryEventDetail_KindOfHandledException, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.TelemetryHandledExceptionKindEnum_SystemGatherControllerParseQueryXml) },
                };

                Telemetry.RecordEvent(telemetrySessionId, TelemetryEvent.TelemetryEvent_HandledException, eventDetails);

                // Some reports may reasonability tolerate failures here
            }
            return true;
        }

        #endregion

        #region Post-Read Normalization...

        //----------------------------------------------------------------------
        // This function is called once after loading the configuration file and
        // it does two things:  1) It normalizes the entries making sure that
        // certain attributes that only alter behaviors are initialized to sane
        // settings, and 2) It collapses class instances (by expanding them).
        //----------------------------------------------------------------------
        private void Normalize()
        {
            TraceMethodStart("", "Normalize");
            // Logging is suppressed for the expansion pass, which can make many WMI searches, and
            // restored afterwards.
            _wmiSearch.SuppressLogging = true;

            // Expansion must come first, so that cloned instance nodes exist and carry their
            // WmiInstance before properties are pushed down to their children.
            ExpandNodes(null, SystemGather.RootNode);
            PropagateNodeProperties(SystemGather.RootNode);

            _wmiSearch.SuppressLogging = false;
            TraceMethodEnd("", "Normalize");
        }

        //----------------------------------------------------------------------
        // This (recursive) function replaces children with class instances too.
        // Note: The node being passed in is the parent...
        //----------------------------------------------------------------------
        private void ExpandNodes(SystemGatherNode parentNode, SystemGatherNode node)
        {
            // Collapse nodes get an instance name in place, instance nodes are cloned into their
            // parent, and default nodes are left as they are; every node then recurses into its
            // children. The parent is null only for the root, so the root must not be a
            // WmiClassInstances node, whose branch reads parentNode.
            switch (node.Type)
            {
                case SystemGatherNodeType.WmiClassCollapse:
                    {
                        //----------------------------------------------------------------------
                        // Finds an instance of the specified class (filtered by the specified attributes)
                        // and replaces the class name with the value found for that instance instead.
                        // For certain filter types, with multiple results, we will select the first.
                        //----------------------------------------------------------------------
                        var filteredClass = _wmiSearch.SearchClassWithInstanceFilter(node.WmiNamespace, node.WmiClass, node.FilterProperty, node.FilterValue, node.FilterMatch);
                        // With no match, WmiInstance stays as it was and may later be filled from
                        // the parent by PropagateNodeProperties.
                        if (filteredClass.Instances.Count < 1)
                        {
                            Logging.TraceWarning($"Failed to find WMI class {node.WmiClass} ({node.Type}) with an instance " +
                                $"after filter (property={node.FilterProperty}, value={node.FilterValue}, match={node.FilterMatch})", GetType(), nameof(ExpandNodes));
                        }
                        else
                        {
                            if (filteredClass.Instances.Count != 1)
                            {
                                Logging.TraceWarning($"Expected one instance of WMI class {node.WmiClass}, but found {filteredClass.Instances.Count} instances", GetType(), nameof(ExpandNodes));
                            }
                            // Pick the first instance one
                            var firstInstance = filteredClass.Instances[filteredClass.Instances.Keys.First()];
                            // The first key in the dictionary's enumeration order picks the
                            // instance, and its Name, not its key, becomes WmiInstance.
                            node.WmiInstance = firstInstance.Name;
                        }
                        break;
                    }

                case SystemGatherNodeType.WmiClassInstances:
                    {
                        //----------------------------------------------------------------------
                        // This replaces the node with a copy of each instance of the specified class (filtered by the specified attributes)
                        // with that instance's WMI name path replacing the class name respectively.
                        //----------------------------------------------------------------------
                        if (node.Placeholder && !node.Expanded && !parentNode.Placeholder)
                        {
                            // Runs only for an unexpanded placeholder whose parent is not itself a
                            // placeholder. Each placeholder therefore expands once, and a
                            // placeholder nested under another waits until it is copied under a
                            // real node. The placeholder stays in the tree, marked Expanded, even
                            // when no instance matched.
                            var filteredClass = _wmiSearch.SearchClassWithInstanceFilter(node.WmiNamespace, node.WmiClass, node.FilterProperty, node.FilterValue, node.FilterMatch);
                            if (filteredClass.Instances.Count < 1)
                            {
                                Logging.TraceWarning($"Failed to find WMI class {node.WmiClass} ({node.Type}) with an instance " +
                                    $"after filter (property={node.FilterProperty}, value={node.FilterValue}, match={node.FilterMatch})", GetType(), nameof(ExpandNodes));
                            }
                            else
                            {
                                // Each instance key of the filtered class is considered in turn,
                                // and by default each one is included.
                                foreach (var instanceKey in filteredClass.Instances.Keys)
                                {
                                    bool include = true;
                                    // With LogicalDisk filtering the parent is expected to
                                    // describe a disk drive. An instance is kept only if it can be
                                    // reached from that drive through its partitions.
                                    if (node.WmiFilterType == SystemGatherNodeWmiFilterType.LogicalDisk)
                                    {
                                        include = false;
                                        // The parent's own namespace, class and instance locate
                                        // the drive; if it cannot be found, every instance is
                                        // excluded.
                                        var diskDriveMatch = _wmiSearch.SearchInstance(parentNode.WmiNamespace, parentNode.WmiClass, parentNode.WmiInstance);
                                        if (diskDriveMatch != null)
                                        {
                                            // First hop: the partitions associated with the drive.
                                            var walkChain1 = $@"ASSOCIATORS OF {{{diskDriveMatch.Name}}} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                                            var enumChain1 = _wmiSearch.ExecuteWmiQuery(node.WmiNamespace, walkChain1);
                                            if (enumChain1?.Count > 0)
                                            {
                                                foreach (var item1 in enumChain1)
                                                {
                                                    // Second hop: the logical disks on each partition. A
                                                    // disk whose Name equals the current instance key
                                                    // marks that key for inclusion.
                                                    var walkChain2 = $@"ASSOCIATORS OF {{{item1.Name}}} WHERE AssocClass = Win32_LogicalDiskToPartition";
                                                    var enumChain2 = _wmiSearch.ExecuteWmiQuery(node.WmiNamespace, walkChain2);
                                                    if (enumChain2?.Count > 0)
                                                    {
                                                        foreach (var item2 in enumChain2)
                                                        {
                                                            if (item2.Name == instanceKey)
                                                            {
                                                                include = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (include)
                                    {
                                        // Each included instance gets a deep copy of the
                                        // placeholder. The copy becomes a Default node bound to
                                        // that instance key, so its queries and copied children
                                        // read that instance.
                                        var clonedNode = node.DeepCopy();

                                        clonedNode.Type = SystemGatherNodeType.Default;
                                        clonedNode.WmiInstance = instanceKey;
                                        // Clearing Placeholder lets placeholders inside the copied
                                        // children expand under this copy. The copy is appended to
                                        // the placeholder's parent as a sibling and expanded at
                                        // once.
                                        clonedNode.Placeholder = false;

                                        // Add to the grandparent that invoked the find / placeholder usage node
                                        parentNode.Children.Add(clonedNode);
                                        // RECURSION: Start at new parentNode (previous level placeholder),
                                        // but the iteration continues for additional children also.
                                        ExpandNodes(parentNode, clonedNode);
                                    }
                                }
                            }
                            // Mark that this is an expansion of Placeholder (NameQuery: Datum)
                            node.Expanded = true;
                        }
                        break;
                    }

                case SystemGatherNodeType.Default:
                    break;
            }

            // RECURSION:
            var nodeList = new List<SystemGatherNode>();

            // Children are copied to a list first because expanding a placeholder child appends
            // clones to this node's Children. The clones are already expanded by their own
            // recursive call and are not in the copy, so they are not visited twice.
            foreach (SystemGatherNode childNode in node.Children)
            {
                nodeList.Add(childNode);
            }

            foreach (var childNode in nodeList)
            {
                // This node is passed as the parent, which is how placeholder children know where
                // to add their clones.
                ExpandNodes(node, childNode);
            }
        }

        private void PropagateNodeProperties(SystemGatherNode node)
        {
            // Top-down pass: each child takes its parent's values before recursing, so a setting
            // flows through any number of levels. A category on a top node reaches a grandchild
            // when both it and its parent are Undefined.
            foreach (var childNode in node.Children)
            {
                // Propagate category down the hierarchy
                if (childNode.Category == SystemGatherNodeCategory.Undefined)
                {
                    childNode.Category = node.Category;
                }
                // Propagate WMI class down the hierarchy
                if (!string.IsNullOrWhiteSpace(node.WmiClass) && string.IsNullOrWhiteSpace(childNode.WmiClass))
                {
                    // Only a blank class or instance is filled; a value set explicitly on a child
                    // is kept.
                    childNode.WmiClass = node.WmiClass;
                }
                // Propagate WMI instance down the hierarchy
                if (!string.IsNullOrWhiteSpace(node.WmiInstance) && string.IsNullOrWhiteSpace(childNode.WmiInstance))
                {
                    childNode.WmiInstance = node.WmiInstance;
                }
                // Recursion
                PropagateNodeProperties(childNode);
            }
        }

        #endregion

        #region WMI Queries...

        //----------------------------------------------------------------------
        // Executes the specified wmiProperty from the wmiNamespace\wmiClass\wmiInstance
        // Note: buggy System.Management instrumentation in the .NET Framework 4.x sometimes
        // results in the WMI instance returning with a null for the specified property,
        // and it is not clear why at the time of writing this code.  The prototyped
        // implementation seems to work in situ, but the final interface is not satisfactory.
        //----------------------------------------------------------------------
        private string ExecuteWmiPropertyQuery(string wmiNamespace, string wmiClass, string wmiInstance, string wmiProperty)
        {
            TraceMethodStart("wmiNamespace: " + wmiNamespace + ", wmiClass: " + wmiClass + ", wmiInstance: " + wmiInstance + ", wmiProperty: " + wmiProperty, "ExecuteWmiPropertyQuery");
            // Returns the property value's ToString, or null when the search finds no property,
            // the value is null, or the search throws.
            string result = null;

            try
            {
                result = _wmiSearch.SearchProperty(wmiNamespace, wmiClass, wmiInstance, wmiProperty)?.Value?.ToString();
            }
            catch (Exception ex)
            {
                Logging.TraceError("Error finding WMI property at " + wmiNamespace + "\\" + wmiClass + "\\" + wmiInstance + "\\" + wmiProperty, ex, GetType(), "ExecuteWmiPropertyQuery");
            }

            TraceMethodEnd(result, "ExecuteWmiPropertyQuery");
            return result;
        }

        //----------------------------------------------------------------------
        // Format WMI string non-Asian whole number System Locale to alphabetic Culture format
        // This is why the Webpage IS NOT LOCALIZED in different languages assuming they have this version of Windows -- the page is static language data.
        // The dominant language must be English, and it translates based on System Locale whole numbers
        //----------------------------------------------------------------------
        private string FormatWmiPropertyValueAsCulture(string value)
        {
            TraceMethodStart("value: " + value, "FormatWmiPropertyValueAsCulture");
            string result = null;
            try
            {
                // The value is parsed as hexadecimal, so "0409" becomes 1033, which is used as the
                // locale id for the culture. Bad text or an unknown id is logged, and null is
                // returned.
                result = new CultureInfo(Convert.ToInt32(value, 16)).DisplayName;
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "FormatWmiPropertyValueAsCulture");
            }
            TraceMethodEnd(value, "FormatWmiPropertyValueAsCulture");
            return result;
        }

        //----------------------------------------------------------------------
        // Format WMI string Win32_ComputerSystem.TotalPhysicalMemory to Gigabyte float value
        //----------------------------------------------------------------------
        private double FormatWmiPropertyValueAsGigabytesFromBytes(string value, bool round = true)
        {
            TraceMethodStart($"value: {value}, round: {round}", "FormatWmiPropertyValueAsGigabytesFromBytes");
            double result = 0;
            try
            {
                // Divides by 1024^3 = 1073741824, so 8589934592 bytes gives 8, plus 0.5 when round
                // is true. Text that is not an integer logs an error and returns 0.
                result = (long.Parse(value) / Math.Pow(1024, 3)) + (round ? 0.5 : 0);
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "FormatWmiPropertyValueAsGigabytesFromBytes");
            }
            TraceMethodEnd(result, "FormatWmiPropertyValueAsGigabytesFromBytes");
            return result;
        }

        //----------------------------------------------------------------------
        // Format WMI string OperatingSystem.TotalVisibleMemorySize to Gigabyte float value
        //----------------------------------------------------------------------
        private double FormatWmiPropertyValueAsGigabytesFromKilobytes(string value, bool round = true)
        {
            TraceMethodStart($"value: {value}, round: {round}", "FormatWmiPropertyValueAsGigabytesFromKilobytes");
            double result = 0;
            try
            {
                // Divides by 1024^2, so 8388608 KB gives 8, plus 0.05 when round is true; a parse
                // failure returns 0.
                result = (long.Parse(value) / Math.Pow(1024, 2)) + (round ? 0.05 : 0);
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "FormatWmiPropertyValueAsGigabytesFromKilobytes");
            }
            TraceMethodEnd(result, "FormatWmiPropertyValueAsGigabytesFromKilobytes");
            return result;
        }

        //----------------------------------------------------------------------
        // Format WMI string megabyte value to Gigabyte float value
        //----------------------------------------------------------------------
        private double FormatWmiPropertyValueAsGigabytesFromMegabytes(string value)
        {
            TraceMethodStart("value: " + value, "FormatWmiPropertyValueAsGigabytesFromMegabytes");
            double result = 0;
            try
            {
                // Divides by 1024 with no offset, so 1536 MB gives 1.5; a parse failure returns 0.
                result = (long.Parse(value) / Math.Pow(1024, 1));
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "FormatWmiPropertyValueAsGigabytesFromMegabytes");
            }
            TraceMethodEnd(result, "FormatWmiPropertyValueAsGigabytesFromMegabytes");
            return result;
        }

        //----------------------------------------------------------------------
        // Get the requested value from local machine registry
        //----------------------------------------------------------------------
        private string ExecuteRegistryValueQuery(string registryKey, string registryValue)
        {
            TraceMethodStart("registryKey: " + registryKey + ", registryValue: " + registryValue, "ExecuteRegistryValueQuery");

            string data = null;
            try
            {
                // The key is opened under the local-machine hive through the shared
                // RegistryController and disposed after reading.
                using (var key = RegistryController.GetInstance().GetRegistryKey(RegistryHive.LocalMachine, registryKey))
                {
                    // A missing value makes GetValue return null and ToString throw. The catch
                    // turns that into a null result, which ExecuteQuery may replace with the
                    // default resource.
                    data = key.GetValue(registryValue).ToString();
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "ExecuteRegistryValueQuery");
            }

            TraceMethodEnd(data, "ExecuteRegistryValueQuery");
            return data;
        }

        #region Registry

        //----------------------------------------------------------------------
        // List installed .NET Frameworks versions from registry
        //----------------------------------------------------------------------
        private string GetRegistryDotNetFrameworkVersions()
        {
            TraceMethodStart("", "GetRegistryDotNetFrameworkVersions");

            List<string> ndpVersions = new List<string>();

            try
            {
                // Opened through GetRegistryKeyNo32BitOn64Bit under the framework-versions subkey
                // constant, and disposed when the scan ends.
                using (RegistryKey ndpKey = RegistryController.GetInstance().GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, BaseRegistryController.DOT_NET_FRAMEWORK_VERSIONS_SUBKEY))
                {
                    // A missing key yields no subkey names, and the result is then an empty
                    // string.
                    if (ndpKey?.GetSubKeyNames() is string[] subKeyNames)
                    {
                        foreach (string versionKeyName in subKeyNames)
                        {
                            // Silently skip 'Client' and 'Full'
                            if (versionKeyName.StartsWith("v"))
                            {
                                RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                                // Each key's Version value is collected once; duplicates across
                                // keys are skipped.
                                string version = ((string)versionKey?.GetValue("Version", ""))?.Trim();
                                if (!string.IsNullOrWhiteSpace(version) && !ndpVersions.Contains(version))
                                {
                                    ndpVersions.Add(version);
                                }
                                // Older 4.0 frameworks
                                if (versionKey != null)
                                {
                                    // Nested subkeys of each version key are read as well, because
                                    // some versions keep their Version value one level down.
                                    var subKeyNames1 = versionKey.GetSubKeyNames();
                                    foreach (string versionKeyName1 in subKeyNames1)
                                    {
                                        var versionKey1 = versionKey.OpenSubKey(versionKeyName1);
                                        var version1 = ((string)versionKey1?.GetValue("Version", ""))?.Trim();
                                        if (!string.IsNullOrWhiteSpace(version1) && !ndpVersions.Contains(version1))
                                        {
                                            ndpVersions.Add(version1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "GetRegistryDotNetFrameworkVersions");
            }

            // Sorted as strings, not as version numbers, so "10.0" would sort before "2.0".
            ndpVersions.Sort();

            // Joined with a comma and space, e.g. "2.0.50727, 3.5.30729, 4.8". ExecuteQuery
            // returns this directly, so an empty string never reaches the default resource.
            string result = string.Join(", ", ndpVersions.ToArray());

            TraceMethodEnd(result, "GetRegistryDotNetFrameworkVersions");
            return result;
        }

        private string GetRegistryDefaultInternetBrowser()
        {
            try
            {
                // The default browser is the subkey name stored as the default value of the
                // browsers key, looked up among the installed entries. A null name makes
                // ContainsKey throw; the exception is caught below and null is returned.
                var installedRegistryInternetBrowsers = GetRegistryInstalledInternetBrowsersAsDictionary(out var defaultBrowserKey);
                if (installedRegistryInternetBrowsers?.ContainsKey(defaultBrowserKey) == true)
                {
                    return installedRegistryInternetBrowsers[defaultBrowserKey];
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "GetRegistryDefaultInternetBrowser");
            }
            return null;
        }

        private string GetRegistryInstalledInternetBrowsers()
        {
            // Joins every installed browser's display name with ", ". The dictionary is never
            // null, so an empty or unreadable registry gives an empty string.
            var installedRegistryInternetBrowser = GetRegistryInstalledInternetBrowsersAsDictionary(out var defaultBrowserKey);
            var result = string.Join(", ", installedRegistryInternetBrowser.Values.ToArray());
            return result;
        }

        private Dictionary<string, string> GetRegistryInstalledInternetBrowsersAsDictionary(out string defaultBrowserKey)
        {
            TraceMethodStart("", "GetRegistryInstalledInternetBrowsersAsDictionary");
            Dictionary<string, string> installedRegistryInternetBrowser = new Dictionary<string, string>();
            defaultBrowserKey = null;
            try
            {
                using (var startMenuInternetKey = RegistryController.GetInstance().GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, BaseRegistryController.INTERNET_BROWSERS_SUBKEY))
                {
                    // The key's default value names the subkey of the default browser.
                    defaultBrowserKey = (string)startMenuInternetKey?.GetValue("");
                    var subKeyNames = startMenuInternetKey?.GetSubKeyNames();
                    if (subKeyNames != null)
                    {
                        foreach (var startMenuInternet in subKeyNames)
                        {
                            // Each subkey's default value is its display name, and blank names are
                            // skipped.
                            var browserKey = startMenuInternetKey.OpenSubKey(startMenuInternet);
                            var value = ((string)browserKey?.GetValue(""))?.Trim();
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                if (value == INTERNET_EXPLORER_VALUE)
                                {
                                    // The matching browser gets its version appended after a
                                    // space. If no version is found, the name ends with a trailing
                                    // space.
                                    value = value + " " + GetRegistryInternetExplorerVersion();
                                }
                                if (!installedRegistryInternetBrowser.ContainsKey(value))
                                {
                                    installedRegistryInternetBrowser.Add(startMenuInternet, value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "GetRegistryInstalledInternetBrowsersAsDictionary");
            }
            TraceMethodEnd("", "GetRegistryInstalledInternetBrowsersAsDictionary");
            return installedRegistryInternetBrowser;
        }

        #endregion

        private string GetRegistryInternetExplorerVersion()
        {
            TraceMethodStart("", "GetRegistryInternetExplorerVersion");
            string version = string.Empty;
            try
            {
                using (var registryInternetExplorerKey = RegistryController.GetInstance().GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, BaseRegistryController.INTERNET_EXPLORE_VERSION_SUBKEY))
                {
                    // svcVersion is tried first, and Version only when that is blank. A missing
                    // key leaves the result null rather than empty.
                    version = (string)registryInternetExplorerKey?.GetValue("svcVersion");
                    if (string.IsNullOrWhiteSpace(version))
                    {
                        version = (string)registryInternetExplorerKey?.GetValue("Version");
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "GetRegistryInternetExplorerVersion");
            }
            TraceMethodEnd(version, "GetRegistryInternetExplorerVersion");
            return version;
        }

        #endregion
    }
}
