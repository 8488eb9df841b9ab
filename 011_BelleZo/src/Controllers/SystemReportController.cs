/*
 * Turns a system inventory tree into an HTML report file in the log directory and returns its
 * path, or null on any failure. GenerateReport sets the thread culture and calls
 * GenerateHtmlReport, which loads the template through LoadReportTemplate and fills in two text
 * markers. The first marker gets the scan date and time. The second gets the HTML that
 * GenerateNodeHtml builds by walking the tree recursively; OrganizeNodeDetails reorders each
 * device's children before they are rendered. Both the template read and the report write first
 * require the file-path check to return SafeFile.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Models;
using System.IO;
using System.Net;
using Intel.DSA.CommonCore.Controllers.Computer;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Interfaces;
using UserLanguage = Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Generates a System Report
    /// </summary>
    public class SystemReportController : LoggingBaseClass
    {
        /// <summary>
        /// File path for the Report Template
        /// </summary>
        public string TemplateFilePath { private get; set; }

        /// <summary>
        /// File path for the Report
        /// </summary>
        public string ReportFilePath { private get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemReportController"/> class.
        /// </summary>
        public SystemReportController(ISettingsRead readOnlySettings, uint telemetrySessionId)
        {
            // Kept for GenerateReport; the settings are used only here to build the report path
            // and are not stored.
            _telemetrySessionId = telemetrySessionId;

            // Setup the Template and Report file paths
            TemplateFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemReportTemplate.html");
            // The file name is fixed, so each run replaces the previous report in the same
            // directory.
            ReportFilePath = Path.Combine(readOnlySettings.GetDsaLogDirectory(), "Detailed-System-Report.html");
        }

        /// <summary>
        /// Generates a System Report
        /// </summary>
        /// <param name="systemInventory">System Inventory for this system</param>
        /// <param name="userLanguage">User language</param>
        /// <param name="type">Output type.  Defaults to HTML</param>
        /// <returns>File path to the generated System Report</returns>
        public string GenerateReport(SystemInventory systemInventory, UserLanguage userLanguage, SystemReportOutputType type = SystemReportOutputType.Html)
        {
            // Only the HTML type produces output; any other type returns null and writes nothing.
            if (type == SystemReportOutputType.Html)
            {
                // Runs before the report is built, because the short date and time strings written
                // into it depend on the current thread culture.
                Localization.SetThreadCulture(userLanguage);
                // A false result becomes null, which Scan logs as a report-generation error.
                if (!GenerateHtmlReport(systemInventory, ReportFilePath, TemplateFilePath, _telemetrySessionId)) return null;

                return ReportFilePath;
            }
            return null;
        }

        /// <summary>
        /// Generates a HTML System Report
        /// </summary>
        /// <param name="systemInventory">System Inventory for this system</param>
        /// <param name="reportFileName">File name for the report</param>
        /// <param name="templateFileName">File name for the HTML template</param>
        private bool GenerateHtmlReport(SystemInventory systemInventory, string reportFileName, string templateFileName, uint telemetrySessionId)
        {
            TraceMethodStart($"reportFileName: {reportFileName}, templateFileName: {templateFileName}");

            // If the template can't be read, the method goes straight to the final false return.
            if (LoadReportTemplate(templateFileName, telemetrySessionId, out string contents))
            {
                try
                {
                    // Every occurrence of the marker is replaced with the local date and time
                    // joined by one space.
                    contents = contents.Replace(SCAN_DATE_TIME_MARKER, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());

                    var scanNodeStringBuilder = new StringBuilder();
                    // The root itself is never rendered; each of its children becomes one
                    // top-level section. OrganizeNodeDetails inserts title nodes into, and
                    // reorders, a node's Children list, so each call is given the result of Clone
                    // rather than the inventory node itself.
                    foreach (SystemInventoryNode node in systemInventory.RootNode.Children)
                    {
                        GenerateNodeHtml(node.Clone(), 0, scanNodeStringBuilder);
                    }

                    contents = contents.Replace(SCAN_NODES_MARKER, scanNodeStringBuilder.ToString());

                    FileSystemSafetyController fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
                    // A path that fails the check returns false with no telemetry event, unlike
                    // the exception path below.
                    if (fileSystemSafetyController.IsFileSafe(reportFileName) != PathSafetyEnum.SafeFile)
                    {
                        TraceMethodEnd(false);
                        return false;
                    }

                    File.WriteAllText(reportFileName, contents);
                    TraceMethodEnd(true);
                    return true;
                }
                catch (Exception exception)
                {
                    // An exception from filling the markers, cloning nodes or writing the file is
                    // logged and recorded with its type. Control then falls through to return
                    // false.
                    Logging.TraceError(exception, GetType());

                    Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails = new Dictionary<TelemetryEventDetail, BaseDetailValue>
                        {
                            { TelemetryEventDetail.ExceptionType, new TelemetryStringValue(exception.GetType().ToString()) },
                            { TelemetryEventDetail.HandledExceptionKind, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.ExceptionWhenGeneratingSystemReport) }
                        };
                    Telemetry.RecordEvent(telemetrySessionId, TelemetryEvent.HandledExceptionOccurred, eventDetails);
                }
            }

            TraceMethodEnd(false);
            return false;
        }

        /// <summary>
        /// Generates a HTML section for the node and any child nodes
        /// </summary>
        /// <param name="node">The target node</param>
        /// <param name="level">The "depth" of the target node</param>
        /// <param name="nodeStringBuilder">Node string builder</param>
        private static void GenerateNodeHtml(SystemInventoryNode node, int level, StringBuilder nodeStringBuilder, bool hasDetails = false)
        {
            // Returning here also skips the node's whole subtree, because its children are never
            // visited.
            if (node.ExcludeFromReport) return;

            // Level 0 opens a section with a heading and a table body, and the matching block at
            // the end closes them after all descendants have been appended.
            if (level == 0)
            {
                nodeStringBuilder.AppendLine("<section>");
                nodeStringBuilder.AppendLine($"<h3>{WebUtility.HtmlEncode(node.Name)}</h3>");
                nodeStringBuilder.AppendLine("<table>");
                nodeStringBuilder.AppendLine("<tbody>");
                // hasDetails is decided only at level 0 and passed down unchanged. It is true for
                // any category other than Computer and OperatingSystem, which turns on detail
                // reordering for that section's devices.
                if (node.Category != "Computer" && node.Category != "OperatingSystem")
                {
                    hasDetails = true;

                }
                else
                {
                    hasDetails = false;
                }
            }
            else
            {
                // Every level below 0 becomes one table row whose CSS class carries the depth; for
                // example, level 2 produces class "level2".
                nodeStringBuilder.AppendLine("<tr>");
                // Name-only rows span both columns; the title nodes inserted by
                // OrganizeNodeDetails take this form.
                if (node.NameOnly)
                {
                    nodeStringBuilder.AppendLine($"<th class=\"level{level} device\" colspan=\"2\">{WebUtility.HtmlEncode(node.Name)}</th>");
                }
                else
                {
                    nodeStringBuilder.AppendLine($"<th class=\"level{level}\">{WebUtility.HtmlEncode(node.Name)}</th>");
                    // The value goes through string interpolation, so a null value renders as an
                    // empty cell instead of failing the encode.
                    nodeStringBuilder.AppendLine($"<td>{WebUtility.HtmlEncode($"{node.Value}")}</td>");
                }
                nodeStringBuilder.AppendLine("</tr>");

            }

            // Only level-1 nodes in a detail section, the devices, have their children reordered;
            // deeper levels keep their original order.
            if (hasDetails && level == 1)
            {
                foreach (SystemInventoryNode childNode in OrganizeNodeDetails(node.Children))
                {
                    GenerateNodeHtml(childNode, level + 1, nodeStringBuilder, hasDetails);
                }
            }
            else
            {
                foreach (SystemInventoryNode childNode in node.Children)
                {
                    GenerateNodeHtml(childNode, level + 1, nodeStringBuilder, hasDetails);
                }
            }


            if (level == 0)
            {

                nodeStringBuilder.AppendLine("</tbody>");
                nodeStringBuilder.AppendLine("</table>");
                nodeStringBuilder.AppendLine("</section>");
                nodeStringBuilder.AppendLine();
            }
        }

        /// <summary>
        /// Reorders the nodes into 2 groups.
        /// Driver details (Driver Version, Driver Date) are listed first
        /// Common device attributes (Example: PCI\VEN_8086) follow
        /// </summary>
        /// <param name="nodes">The nodes that need to be reordered</param>
        /// <returns>Driver details followed by common device attributes</returns>
        private static List<SystemInventoryNode> OrganizeNodeDetails(List<SystemInventoryNode> nodes)
        {
            // These are localized labels looked up by resource key; driver details are matched by
            // comparing each label with the trimmed node names.
            var detailTitle = SystemGatherController.ExecuteResourcesQuery("DeviceDetails");
            var driverDate = SystemGatherController.ExecuteResourcesQuery("DriverDate");
            var driverVersion = SystemGatherController.ExecuteResourcesQuery("DriverVersion");
            var driverName = SystemGatherController.ExecuteResourcesQuery("DriverName");
            var driverProvider = SystemGatherController.ExecuteResourcesQuery("DriverProviderName");
            var driverDetails = SystemGatherController.ExecuteResourcesQuery("DriverDetails");

            //Add the title for the DeviceDetails.
            nodes.Insert(0, new SystemInventoryNode { NameOnly = true, Name = detailTitle });

            // Each matching node found is moved to the front in turn, so the final order reverses
            // this array. For example, with [A, Version, Date], adding the device title gives
            // [DeviceTitle, A, Version, Date]. Date found gives [Date, DeviceTitle, A, Version],
            // and Version found gives [Version, Date, DeviceTitle, A]. Adding the driver title
            // then gives [DriverTitle, Version, Date, DeviceTitle, A]. Only the first match for
            // each label is moved, and the list passed in is changed in place and returned.
            string[] details = { driverDate, driverVersion, driverName, driverProvider };

            bool foundDetail = false;
            foreach (string detail in details)
            {
                //find section that matches the "detail" until found
                var index = nodes.FindIndex(x => x.Name.Trim() == detail);
                if (index != -1)
                {
                    SystemInventoryNode deviceDetails = nodes[index];
                    nodes.RemoveAt(index);
                    nodes.Insert(0, deviceDetails);
                    foundDetail = true;
                }

            }
            // The device-details title is always inserted, but the driver-details title only when
            // at least one driver label matched.
            if (foundDetail)
            {
                //Add the title for the DriverDetails.  This title is only added if they exist
                var driverTitle = new SystemInventoryNode { NameOnly = true, Name = driverDetails };
                nodes.Insert(0, driverTitle);
            }

            return nodes;
        }

        /// <summary>
        /// Loads a report's HTML template contents
        /// </summary>
        /// <param name="templateFileName">File to load</param>
        /// <param name="template">On success, returns file contents</param>
        private bool LoadReportTemplate(string templateFileName, uint telemetrySessionId, out string template)
        {
            TraceMethodStart($"templateFileName: {templateFileName}");

            // Every failure path leaves the output as an empty string.
            template = string.Empty;
            FileSystemSafetyController fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
            // A path that fails the check returns false without reading the file and without
            // telemetry.
            if (fileSystemSafetyController.IsFileSafe(templateFileName) != PathSafetyEnum.SafeFile)
            {
                TraceMethodEnd(false);
                return false;
            }

            bool result = false;
            try
            {
                // A read failure is logged and recorded as a template-load exception, and the
                // method returns false.
                template = File.ReadAllText(templateFileName);
                result = true;
            }
            catch (Exception exception)
            {
                Logging.TraceError(exception, GetType());
                Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails = new Dictionary<TelemetryEventDetail, BaseDetailValue>
                        {
                            { TelemetryEventDetail.ExceptionType, new TelemetryStringValue(exception.GetType().ToString()) },
                            { TelemetryEventDetail.HandledExceptionKind, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.ReportTemplateDidNotLoad) }
                        };
                Telemetry.RecordEvent(telemetrySessionId, TelemetryEvent.HandledExceptionOccurred, eventDetails);
            }
            TraceMethodEnd(result);
            return result;
        }

        /// <summary>
        /// Placeholder text that must appear in the template; Replace does nothing when a marker is
        /// absent.
        /// </summary>
        private const string SCAN_DATE_TIME_MARKER = "###SCAN_DATE_TIME###";
        private const string SCAN_NODES_MARKER = "###NODES###";
        private readonly uint _telemetrySessionId;
    }
}
