/*
 * Builds an HTML system report from scan results and writes it to the data directory.
 * GenerateReport sets the thread culture and calls GenerateHtmlReport, then passes the result to
 * SaveReport. GenerateHtmlReport fills two markers in a template supplied by the caller. The
 * section helpers all append to one shared StringBuilder in a fixed order: this PC, then each
 * device category (recursing through GenerateDeviceDetailsHtml), then Intel software. Localized
 * headings come from a SystemGatherResourcesController built from the translations passed to the
 * constructor. SaveReport runs path-safety checks before any write.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using BelleZo.Controllers.Configuration;
using BelleZo.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelleZo.Controllers.Computer
{
    public class SystemReportController
    {
        #region Public Constructors

        /// <summary>
        /// The settings are kept for locating the data directory at save time. The translations
        /// dictionary only feeds the resource controller that looks up keys such as "Computer",
        /// "OperatingSystem", "DriverDetails", "DeviceDetails" and "FirmwareDetails".
        /// </summary>
        public SystemReportController(ISettingsRead readOnlySettings, Dictionary<string, string> translations)
        {
            _readOnlySettings = readOnlySettings;
            _systemGatherResourcesController = new SystemGatherResourcesController(translations);
        }

        #endregion Public Constructors

        #region Private Fields

        /// <summary>
        /// Template placeholder that is replaced with the local short date, a space, and the short
        /// time. If a template lacks it, String.Replace leaves the template unchanged.
        /// </summary>
        private const string SCAN_DATE_TIME_MARKER = "###SCAN_DATE_TIME###";
        /// <summary>
        /// Template placeholder that receives every generated section in one piece, after the date
        /// marker has already been replaced.
        /// </summary>
        private const string SCAN_NODES_MARKER = "###NODES###";

        #endregion Private Fields

        private readonly ISettingsRead _readOnlySettings;
        private readonly SystemGatherResourcesController _systemGatherResourcesController;
        /// <summary>
        /// BIOS property keys that are dropped from the Computer table. Matching is exact and
        /// case-sensitive.
        /// </summary>
        private readonly string[] unusedBiosAttributes = new string[] { "UpdateSupported", "UpToDate", "NeedsUpdate", "UpdateId" };

        #region Public Methods

        /// <summary>
        /// When scanResults is null, the method logs and writes nothing. Only the Html type
        /// produces content. Any other type leaves report null, so it falls through to the "no
        /// contents" log and no file is written.
        /// </summary>
        public void GenerateReport(ScanResults scanResults, UserLanguage userLanguage, string template, SystemReportOutputType type = SystemReportOutputType.Html)
        {
            if (scanResults == null)
            {
                Logging.TraceError("Can't generate system report without scan results", GetType(), nameof(GenerateReport));
                return;
            }

            string report = null;
            string reportFilename = null;

            switch (type)
            {
                case SystemReportOutputType.Html:
                    {
                        // Runs on the same thread before generation, so the culture it sets is in
                        // effect for the short date and time formatting inside GenerateHtmlReport.
                        Localization.SetThreadCulture(userLanguage);

                        report = GenerateHtmlReport(scanResults, template);
                        reportFilename = "Detailed-System-Report.html";
                        break;
                    }
            }

            // This also catches the null that GenerateHtmlReport returns after any exception, so a
            // failed generation never overwrites an earlier report file.
            if (report == null)
            {
                Logging.TraceError("System report has no contents", GetType(), nameof(GenerateReport));
                return;
            }

            SaveReport(report, reportFilename);
        }

        /// <summary>
        /// The checks run in order, and each failure logs and returns without writing. The
        /// directory must report Safe. A missing directory must then be created or verified.
        /// Finally the target file must report FileSafe. Exceptions from the final write are not
        /// caught here.
        /// </summary>
        private void SaveReport(string report, string reportFilename)
        {
            var dataDir = _readOnlySettings.GetDsaDataDirectory();

            var safetyController = new FileSystemSafetyController(new FileSystemController());
            // The safety check runs before the existence test, so it also covers a directory that
            // has not been created yet.
            var dataDirSafety = safetyController.IsDirectorySafe(dataDir, false);
            if (dataDirSafety != PathSafetyEnum.Safe)
            {
                Logging.TraceError($"Failed to generate report because {dataDir} is not safe: {dataDirSafety}", GetType(), nameof(SaveReport));
                return;
            }

            // Short-circuit evaluation means creation is attempted only when the directory is
            // missing. It runs without prompting for tray input.
            if (!Directory.Exists(dataDir) && !safetyController.CreateOrVerifyDsaDirectoriesAndFiles(_readOnlySettings, promptForTrayInput: false))
            {
                Logging.TraceError("Failed to save report because data directory does not exist and cannot be created", GetType(), nameof(SaveReport));
                return;
            }

            var reportFilePath = Path.Combine(dataDir, reportFilename);
            // The file check expects FileSafe, a different enum value from the Safe expected for
            // the directory.
            var reportFileSafety = safetyController.IsFileSafe(reportFilePath, false);
            if (reportFileSafety != PathSafetyEnum.FileSafe)
            {
                Logging.TraceError($"{reportFilePath} not safe {reportFileSafety}", GetType(), nameof(SaveReport));
                return;
            }

            // Writes the whole report in one call and replaces any earlier file with the same
            // name.
            File.WriteAllText(reportFilePath, report);
        }

        /// <summary>
        /// Returns the filled template, or null if anything throws. For example, a null template
        /// fails at the first Replace, and a null Categories fails in the loop. The error is logged
        /// and GenerateReport then skips saving. Sections land where the nodes marker sits, in this
        /// order: PC, categories in dictionary enumeration order, Intel software.
        /// </summary>
        internal string GenerateHtmlReport(ScanResults scanResults, string reportTemplate)
        {
            try
            {
                StringBuilder nodeStringBuilder = new StringBuilder();
                string currentDate = DateTime.Now.ToShortDateString();
                string currentTime = DateTime.Now.ToShortTimeString();

                reportTemplate = reportTemplate.Replace(SCAN_DATE_TIME_MARKER, currentDate + " " + currentTime);

                GenerateThisPcHtml(scanResults.ThisPc, nodeStringBuilder);
                // A null DevicesAndDrivers just omits the device sections, but its Categories must
                // be non-null.
                if (scanResults.DevicesAndDrivers != null)
                {
                    foreach (var category in scanResults.DevicesAndDrivers.Categories.Values)
                    {
                        GenerateCategoryHtml(category, nodeStringBuilder);
                    }
                }

                // A null software list is handled inside the helper, which then emits nothing.
                GenerateFullIntelSoftwareHtml(scanResults.IntelSoftware, nodeStringBuilder);
                reportTemplate = reportTemplate.Replace(SCAN_NODES_MARKER, nodeStringBuilder.ToString());

                return reportTemplate;
            }
            catch (Exception e)
            {
                Logging.TraceError(e, GetType(), nameof(GenerateHtmlReport));
            }

            return null;
        }

        /// <summary>
        /// Emits two sections, Computer and Operating System, or nothing when thisPc is null.
        /// Motherboard and BIOS pairs share one table under a level-1 header holding the PC name.
        /// Keys and values are inserted as text exactly as given.
        /// </summary>
        private void GenerateThisPcHtml(ThisPc thisPc, StringBuilder nodeStringBuilder)
        {
            if (thisPc != null)
            {
                // motherboard
                nodeStringBuilder.AppendLine("<section>");
                nodeStringBuilder.AppendLine("<h3>" + _systemGatherResourcesController.GetTranslationValue("Computer") + "</h3>");
                nodeStringBuilder.AppendLine("<table>");
                nodeStringBuilder.AppendLine("<tbody>");
                nodeStringBuilder.AppendLine("<tr>");
                nodeStringBuilder.AppendLine("<th class=\"level1 device\" colspan=\"2\">" + thisPc.Name + "</th>");
                nodeStringBuilder.AppendLine("</tr>");
                foreach (var property in thisPc.Motherboard)
                {
                    nodeStringBuilder.AppendLine("<tr>");
                    nodeStringBuilder.AppendLine("<th class=\"level2\">" + property.Key + "</th>");
                    nodeStringBuilder.AppendLine("<td>" + property.Value + "</td>");
                    nodeStringBuilder.AppendLine("</tr>");
                }
                foreach (var property in thisPc.Bios)
                {
                    // Skips the update-status style keys listed in unusedBiosAttributes, so only
                    // descriptive BIOS properties reach the table.
                    if (unusedBiosAttributes.Contains(property.Key)) continue;
                    nodeStringBuilder.AppendLine("<tr>");
                    nodeStringBuilder.AppendLine("<th class=\"level2\">" + property.Key + "</th>");
                    nodeStringBuilder.AppendLine("<td>" + property.Value + "</td>");
                    nodeStringBuilder.AppendLine("</tr>");
                }
                nodeStringBuilder.AppendLine("</tbody>");
                nodeStringBuilder.AppendLine("</table>");
                nodeStringBuilder.AppendLine("</section>");

                // operating system
                nodeStringBuilder.AppendLine("<section>");
                nodeStringBuilder.AppendLine("<h3>" + _systemGatherResourcesController.GetTranslationValue("OperatingSystem") + "</h3>");
                nodeStringBuilder.AppendLine("<table>");
                nodeStringBuilder.AppendLine("<tbody>");
                nodeStringBuilder.AppendLine("<tr>");
                // The Edition entry becomes the table title, and the loop below skips it so it is
                // not listed twice.
                nodeStringBuilder.AppendLine("<th class=\"level1 device\" colspan=\"2\">" + thisPc.OperatingSystem.FirstOrDefault(x => x.Key == "Edition").Value + "</th>");
                nodeStringBuilder.AppendLine("</tr>");
                foreach (var property in thisPc.OperatingSystem)
                {
                    if (property.Key == "Edition") continue;
                    nodeStringBuilder.AppendLine("<tr>");
                    nodeStringBuilder.AppendLine("<th class=\"level2\">" + property.Key + "</th>");
                    nodeStringBuilder.AppendLine("<td>" + property.Value + "</td>");
                    nodeStringBuilder.AppendLine("</tr>");
                }
                nodeStringBuilder.AppendLine("</tbody>");
                nodeStringBuilder.AppendLine("</table>");
                nodeStringBuilder.AppendLine("</section>");
            }
        }

        /// <summary>
        /// Writes one section per category, headed by the category's name, with each top-level
        /// device rendered at level 1. The trailing blank line only separates sections in the HTML
        /// source.
        /// </summary>
        private void GenerateCategoryHtml(Category category, StringBuilder nodeStringBuilder)
        {
            nodeStringBuilder.AppendLine("<section>");
            nodeStringBuilder.AppendLine("<h3>" + category.Name + "</h3>");
            nodeStringBuilder.AppendLine("<table>");
            nodeStringBuilder.AppendLine("<tbody>");
            foreach (var device in category.Devices)
            {
                GenerateDeviceDetailsHtml(device, 1, nodeStringBuilder);
            }
            nodeStringBuilder.AppendLine("</tbody>");
            nodeStringBuilder.AppendLine("</table>");
            nodeStringBuilder.AppendLine("</section>");
            nodeStringBuilder.AppendLine();
        }

        /// <summary>
        /// Renders one device and, recursively, its children. The level number picks the CSS class.
        /// The device header uses level N; the driver, device and firmware group headers and their
        /// rows use N+1; drive captions use N+1 and drive rows N+2; children recurse at N+1. For
        /// example, a top device is level 1, its child is level 2, and that child's driver rows are
        /// level 3. Each property entry must contain "Name" and "Value" keys.
        /// </summary>
        private void GenerateDeviceDetailsHtml(DeviceDetails deviceDetails, int level, StringBuilder nodeStringBuilder)
        {
            nodeStringBuilder.AppendLine("<tr>");
            nodeStringBuilder.AppendLine($"<th class=\"level{level} device\" colspan=\"2\">{deviceDetails.Name}</th>");
            nodeStringBuilder.AppendLine("</tr>");

            // driver
            if (deviceDetails.DriverProperties?.Count > 0)
            {
                nodeStringBuilder.AppendLine("<tr>");
                nodeStringBuilder.AppendLine($"<th class=\"level{level + 1} device\" colspan=\"2\">{_systemGatherResourcesController.GetTranslationValue("DriverDetails")}</th>");
                nodeStringBuilder.AppendLine("</tr>");
                foreach (var driver in deviceDetails.DriverProperties)
                {
                    nodeStringBuilder.AppendLine("<tr>");
                    nodeStringBuilder.AppendLine($"<th class=\"level{level + 1}\">{driver["Name"]}</th>");
                    nodeStringBuilder.AppendLine("<td>" + driver["Value"] + "</td>");
                    nodeStringBuilder.AppendLine("</tr>");
                }
            }

            // device properties
            if (deviceDetails.Properties?.Count > 0)
            {
                nodeStringBuilder.AppendLine("<tr>");
                nodeStringBuilder.AppendLine($"<th class=\"level{level + 1} device\" colspan=\"2\">{_systemGatherResourcesController.GetTranslationValue("DeviceDetails")}</th>");
                nodeStringBuilder.AppendLine("</tr>");
                foreach (var property in deviceDetails.Properties)
                {
                    nodeStringBuilder.AppendLine("<tr>");
                    nodeStringBuilder.AppendLine($"<th class=\"level{level + 1}\">{property["Name"]}</th>");
                    nodeStringBuilder.AppendLine("<td>" + property["Value"] + "</td>");
                    nodeStringBuilder.AppendLine("</tr>");
                }
            }

            // firmware
            if (deviceDetails.FirmwareProperties?.Count > 0)
            {
                nodeStringBuilder.AppendLine("<tr>");
                nodeStringBuilder.AppendLine($"<th class=\"level{level + 1} device\" colspan=\"2\">{_systemGatherResourcesController.GetTranslationValue("FirmwareDetails")}</th>");
                nodeStringBuilder.AppendLine("</tr>");
                foreach (var firmware in deviceDetails.FirmwareProperties)
                {
                    nodeStringBuilder.AppendLine("<tr>");
                    nodeStringBuilder.AppendLine($"<th class=\"level{level + 1}\">{firmware["Name"]}</th>");
                    nodeStringBuilder.AppendLine("<td>" + firmware["Value"] + "</td>");
                    nodeStringBuilder.AppendLine("</tr>");
                }
            }

            // drives (child device of controller)
            if (deviceDetails.Drives?.Count > 0)
            {
                // Each drive gets a captioned header at level+1, with its properties one level
                // deeper. Unlike the groups above, drive.Properties is enumerated without a count
                // check.
                foreach (var drive in deviceDetails.Drives)
                {
                    nodeStringBuilder.AppendLine("<tr>");
                    nodeStringBuilder.AppendLine($"<th class=\"level{level + 1} device\" colspan=\"2\">{drive.Caption}</th>");
                    nodeStringBuilder.AppendLine("</tr>");
                    foreach (var property in drive.Properties)
                    {
                        nodeStringBuilder.AppendLine("<tr>");
                        nodeStringBuilder.AppendLine($"<th class=\"level{level + 2}\">{property["Name"]}</th>");
                        nodeStringBuilder.AppendLine("<td>" + property["Value"] + "</td>");
                        nodeStringBuilder.AppendLine("</tr>");
                    }
                }
            }

            // children
            foreach (var child in deviceDetails.Children)
            {
                // Children is enumerated directly. A null there throws, which GenerateHtmlReport
                // catches, and no report is produced.
                GenerateDeviceDetailsHtml(child, level + 1, nodeStringBuilder);
            }
        }

        /// <summary>
        /// A null list emits nothing, while an empty list still emits the section with an empty
        /// table. The heading here is fixed English text rather than a translation.
        /// </summary>
        private void GenerateFullIntelSoftwareHtml(List<IntelSoftware> intelSoftwares, StringBuilder nodeStringBuilder)
        {
            if (intelSoftwares != null)
            {
                nodeStringBuilder.AppendLine("<section>");
                nodeStringBuilder.AppendLine("<h3>Intel Software</h3>");
                nodeStringBuilder.AppendLine("<table>");
                nodeStringBuilder.AppendLine("<tbody>");
                foreach (var intelSoftware in intelSoftwares)
                {
                    GenerateIntelSoftwareHtml(intelSoftware, 1, nodeStringBuilder);
                }
                nodeStringBuilder.AppendLine("</tbody>");
                nodeStringBuilder.AppendLine("</table>");
                nodeStringBuilder.AppendLine("</section>");
                nodeStringBuilder.AppendLine();
            }
        }

        /// <summary>
        /// Writes a name header followed by three fixed rows labelled Version, Size and Install
        /// Date, all in English. The only caller passes level 1, so the rows use the level2 class.
        /// </summary>
        private void GenerateIntelSoftwareHtml(IntelSoftware software, int level, StringBuilder nodeStringBuilder)
        {
            nodeStringBuilder.AppendLine("<tr>");
            nodeStringBuilder.AppendLine($"<th class=\"level{level} device\" colspan=\"2\">{software.Name}</th>");
            nodeStringBuilder.AppendLine("</tr>");

            nodeStringBuilder.AppendLine("<tr>");
            nodeStringBuilder.AppendLine($"<th class=\"level{level + 1}\">Version</th>");
            nodeStringBuilder.AppendLine("<td>" + software.Version + "</td>");
            nodeStringBuilder.AppendLine("</tr>");

            nodeStringBuilder.AppendLine("<tr>");
            nodeStringBuilder.AppendLine($"<th class=\"level{level + 1}\">Size</th>");
            nodeStringBuilder.AppendLine($"<td>{software.Size}</td>");
            nodeStringBuilder.AppendLine("</tr>");

            nodeStringBuilder.AppendLine("<tr>");
            nodeStringBuilder.AppendLine($"<th class=\"level{level + 1}\">Install Date</th>");
            nodeStringBuilder.AppendLine("<td>" + software.InstallDate + "</td>");
            nodeStringBuilder.AppendLine("</tr>");
        }

        /// <summary>
        /// Returns a new list and leaves the input untouched. It holds the driver group (header,
        /// then provider, name, version, date), then the firmware group (header, then
        /// StorageFirmwareRevision), then the "DeviceDetails" header and every remaining node in
        /// its original order. Group headers are NameOnly nodes named with translated text, and the
        /// driver and firmware headers appear only when their group has a node. Example:
        /// [Manufacturer, DriverVersion, StorageFirmwareRevision, DriverProviderName] becomes
        /// [driver header, DriverProviderName, DriverVersion, firmware header,
        /// StorageFirmwareRevision, device header, Manufacturer].
        /// </summary>
        private List<SystemInventoryNode> OrganizeNodeDetails(List<SystemInventoryNode> nodes)
        {
            var deviceDetailsLanguageKey = _systemGatherResourcesController.GetTranslationValue("DeviceDetails");
            var driverDetailsLanguageKey = _systemGatherResourcesController.GetTranslationValue("DriverDetails");
            var firmwareDetailsLanguageKey = _systemGatherResourcesController.GetTranslationValue("FirmwareDetails");

            var driverDateResourceKey = "DriverDate";
            var driverVersionResourceKey = "DriverVersion";
            var driverNameResourceKey = "DriverName";
            var driverProviderNameResourceKey = "DriverProviderName";

            var firmVersionResourceKey = "StorageFirmwareRevision";

            var nonDeviceDetails = new string[] { driverDateResourceKey, driverVersionResourceKey, driverNameResourceKey, driverProviderNameResourceKey, firmVersionResourceKey };

            // Keeps every node whose ResourceKey is not one of the five driver or firmware keys.
            // FirstOrDefault yields null when nothing matches, which means the node is kept. A
            // node with a null ResourceKey also matches nothing and stays.
            var sortedNodeDetailsWithDeviceDetails = new List<SystemInventoryNode>(nodes.Where(n => nonDeviceDetails.FirstOrDefault(nonDevice => nonDevice == n.ResourceKey) == null));

            var deviceDetailsNameOnly = new SystemInventoryNode() { NameOnly = true, Name = deviceDetailsLanguageKey };

            // The device header is inserted unconditionally, so even an empty input returns a list
            // with this one entry.
            sortedNodeDetailsWithDeviceDetails.Insert(0, deviceDetailsNameOnly);

            var driverDetails = new string[] { driverProviderNameResourceKey, driverNameResourceKey, driverVersionResourceKey, driverDateResourceKey };

            List<SystemInventoryNode> sortedNodeDriverDetails = new List<SystemInventoryNode>();

            foreach (var detail in driverDetails)
            {
                // FindIndex returns only the first node with the key. Later duplicates of a driver
                // key are excluded from every group.
                var detailIndex = nodes.FindIndex(x => x.ResourceKey == detail);
                if (detailIndex == -1)
                {
                    continue;
                }

                sortedNodeDriverDetails.Add(nodes[detailIndex]);
            }

            if (sortedNodeDriverDetails.Count > 0)
            {
                var driverDetailsNameOnly = new SystemInventoryNode() { NameOnly = true, Name = driverDetailsLanguageKey };
                sortedNodeDriverDetails.Insert(0, driverDetailsNameOnly);
            }

            var firmDetails = new string[] { firmVersionResourceKey };

            List<SystemInventoryNode> sortedNodeFirmwareDetails = new List<SystemInventoryNode>();

            foreach (var detail in firmDetails)
            {
                // The same first-match lookup is used for the single firmware key, and a missing
                // key leaves the firmware group empty and headerless.
                var detailIndex = nodes.FindIndex(x => x.ResourceKey == detail);
                if (detailIndex == -1)
                {
                    continue;
                }

                sortedNodeFirmwareDetails.Add(nodes[detailIndex]);
            }

            if (sortedNodeFirmwareDetails.Count > 0)
            {
                var firmwareDetailsNameOnly = new SystemInventoryNode() { NameOnly = true, Name = firmwareDetailsLanguageKey };
                sortedNodeFirmwareDetails.Insert(0, firmwareDetailsNameOnly);
            }

            var allSortedNodeDetails = new List<SystemInventoryNode>();

            allSortedNodeDetails.AddRange(sortedNodeDriverDetails);
            allSortedNodeDetails.AddRange(sortedNodeFirmwareDetails);
            allSortedNodeDetails.AddRange(sortedNodeDetailsWithDeviceDetails);

            return allSortedNodeDetails;
        }

        #endregion Public Methods
    }
}
