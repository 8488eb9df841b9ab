/*
 * Parses three XML documents from an ISsdFirmwareAdditionalConfigurationSource into drive,
 * firmware-mapping and firmware-tool models. Each public Get method fetches its own document from
 * the source and throws when the document or its root element is missing. It then walks the nodes
 * with a new XmlController and builds result objects from the values it reads.
 * StrictFileValidation decides what happens to many bad entries: when true they throw, and when
 * false they are logged through ILogging and skipped, while some entries are always skipped
 * silently. The three methods share no state besides the injected source, logger and flag, so they
 * can be called in any order, and each call reads its document again.
 */
using BelleZo.Interfaces;
using BelleZo.Models.CustomDetection;
using BelleZo.Providers.CustomDetection;
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using System.Xml;

namespace BelleZo.Controllers.CustomDetection
{
    public class SsdFirmwareAdditionalConfigurationController : ISsdFirmwareAdditionalConfiguration
    {
        #region Members

        /// <summary>
        /// Receives the warnings written when StrictFileValidation is false and an entry is
        /// skipped.
        /// </summary>
        private readonly ILogging _logging = null;
        /// <summary>
        /// Supplies the XmlDocument each Get method parses; the document is fetched again on every
        /// call.
        /// </summary>
        private readonly ISsdFirmwareAdditionalConfigurationSource _configurationSource = null;

		#endregion

		#region Constructor

		public SsdFirmwareAdditionalConfigurationController(ISsdFirmwareAdditionalConfigurationSource configurationSource,
                                                            ILogging logging)
		{
            _configurationSource = configurationSource;
            _logging = logging;
		}
        #endregion

        #region Public Properties

        /// <summary>
        /// When true, the checks that guard it throw on bad data; when false, they log a warning
        /// and skip the offending entry. It defaults to false, so a new instance is lenient.
        /// </summary>
        public bool StrictFileValidation { get; set; }

        #endregion

        #region Ssd Drive Related Public Methods

        /// <summary>
        /// Retrieves the info on all supported drives (ssds)
        /// </summary>
        /// <returns></returns>
        public SsdDriveData GetDriveData()
        {
            XmlDocument xml = _configurationSource.GetDriveDetect();
            // A null document and a document with no root element are both treated as malformed,
            // whatever StrictFileValidation is.
            if (xml?.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            XmlController xmlController = new XmlController();
            SsdDriveData ssdDriveData = new SsdDriveData();

            string moduleName = null;
            string oem = null;
            string modelFull = null;
            string model = null;
            string configId = null;
            string modelMarketing = null;

            // Only direct children of the root named Product are read; comments and any other
            // element are skipped without a warning.
            foreach (XmlNode productNode in xml.DocumentElement.ChildNodes)
            {
                if (productNode.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }

                if (productNode.Name != "Product")
                {
                    continue;
                }

                // A Product needs a readable Name element, because every drive built from its
                // Model children carries that name as ProductModuleName.
                if (!xmlController.ReadStringValue(productNode["Name"], ref moduleName))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Bad data ({productNode["Name"]}) in Name");
                    }
                    _logging.TraceWarning($"Bad data ({productNode["Name"]}) in Name", GetType(), nameof(GetDriveData));
                    continue;
                }

                // Each Model child becomes one SsdDrive. A model missing its oem attribute or its
                // text is skipped silently, even in strict mode.
                foreach (XmlNode modelNode in productNode.ChildNodes)
                {
                    if (modelNode.Name != "Model")
                    {
                        continue;
                    }

                    if (!xmlController.ReadStringAttribute(modelNode, "oem", ref oem))
                    {
                        continue;
                    }

                    if (!xmlController.ReadStringValue(modelNode, ref modelFull))
                    {
                        continue;
                    }

                    // Strips the leading prefix from the text before it is stored, so two models
                    // that differ only by that prefix end up with the same Model value.
                    model = ExtractModel(modelFull);
                    if (model == null)
                    {
                        continue;
                    }

                    // configId and Marketing are optional: their return values are ignored and the
                    // model is added either way.
                    xmlController.ReadStringAttribute(modelNode, "configId", ref configId);
                    xmlController.ReadStringAttribute(modelNode, "Marketing", ref modelMarketing);

                    SsdDrive newSsdDrive = new SsdDrive() { ConfigId = configId,
                                                            ModelMarketingName = modelMarketing,
                                                            Model = model,
                                                            ProductModuleName = moduleName,
                                                            Oem = oem };

                    ssdDriveData.AddDrive(newSsdDrive);
                }
            }

            return ssdDriveData;
        }

        #endregion

        #region Public FW Method Methods

        /// <summary>
        /// Retrieves the firmware map info for all firmware packages
        /// </summary>
        /// <returns></returns>
        public SsdDriveFirmwareData GetFirmwareMap()
        {
            // The same null or rootless check as in GetDriveData applies to the mapping document.
            XmlDocument xml = _configurationSource.GetFirmwareMapping();
            if (xml?.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            XmlController xmlController = new XmlController();
            SsdDriveFirmwareData ssdDriveFirmwareData = new SsdDriveFirmwareData();

            string moduleName = null;
            string oem = null;
            string fromVersion = null;
            string toVersion = null;
            string configId = null;

            // Products are read from the Products element of the root's first child node, not from
            // the root itself.
            foreach (XmlNode productNode in xml.DocumentElement.ChildNodes[0]["Products"])
            {
                // A product without a Name attribute is skipped silently, and the product named in
                // the check below is always excluded.
                if (!xmlController.ReadStringAttribute(productNode, "Name", ref moduleName))
                {
                    continue;
                }

                // Skip JayCrest
                if (moduleName.Equals("JayCrest", System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Only an OEMS child named Generic (in any letter case) is processed. After the
                // first one is handled, the break statements below leave this loop, so later OEM
                // entries of the product are never visited.
                foreach (XmlNode oemsNode in productNode["OEMS"])
                {
                    if (!xmlController.ReadStringAttribute(oemsNode, "Name", ref oem))
                    {
                        continue;
                    }

                    // Skip models for specific OEMs
                    if (!oem.Equals("Generic", System.StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Mappings are grouped by configId in this dictionary, and mappings that have
                    // no configId go into the single moduleMap. Both are rebuilt for each product.
                    Dictionary<string, FirmwareMap> configIdMaps = new Dictionary<string, FirmwareMap>();
                    FirmwareMap moduleMap = null;

                    foreach (XmlNode firmwareMappingsNode in oemsNode["Firmware_Mappings"])
                    {
                        // A mapping missing From_FW or To_FW text is dropped silently.
                        if (!xmlController.ReadStringValue(firmwareMappingsNode["From_FW"], ref fromVersion))
                        {
                            continue;
                        }

                        if (!xmlController.ReadStringValue(firmwareMappingsNode["To_FW"], ref toVersion))
                        {
                            continue;
                        }

                        // look for configId
                        if (xmlController.ReadStringAttribute(firmwareMappingsNode, "configId", ref configId))
                        {
                            // A configId seen before must point to the same To_FW version, and its
                            // From_FW is then added to the existing map. For example, A->X and
                            // B->X under configId c1 give one map, to X from A and B.
                            if (configIdMaps.ContainsKey(configId))
                            {
                                // A conflicting target, such as a later C->Y under c1, throws in
                                // strict mode; otherwise it is logged and only that mapping is
                                // dropped.
                                if (configIdMaps[configId].ToVersion != toVersion)
                                {
                                    if (StrictFileValidation)
                                    {
                                        throw new Exception($"Bad data: {configIdMaps[configId].ToVersion} != {toVersion} in {moduleName} (configId={configId}");
                                    }
                                    _logging.TraceWarning($"Bad data: {configIdMaps[configId].ToVersion} != {toVersion} in {moduleName} (configId={configId}",
                                                          GetType(), nameof(GetFirmwareMap));
                                    continue;
                                }
                                configIdMaps[configId].FromVersions.Add(fromVersion);
                                continue;
                            }
                            // The first mapping for a configId creates its map, with the From_FW
                            // as the first source version.
                            FirmwareMap firmwareMap = new FirmwareMap() { ModuleName = moduleName,
                                                                          ConfigId = configId,
                                                                          ToVersion = toVersion };
                            firmwareMap.FromVersions.Add(fromVersion);
                            configIdMaps.Add(configId, firmwareMap);
                            continue;
                        }

                        // fall back to module
                        if (moduleMap == null)
                        {
                            // The first mapping without a configId sets the target version for the
                            // whole product.
                            moduleMap = new FirmwareMap() { ModuleName = moduleName,
                                                            ConfigId = null,
                                                            ToVersion = toVersion };
                            moduleMap.FromVersions.Add(fromVersion);
                            continue;
                        }
                        // Later mappings without a configId must share that target. For example,
                        // D->Z followed by E->Z gives one map to Z from D and E, while a following
                        // F->W is rejected or logged.
                        if (moduleMap.ToVersion != toVersion)
                        {
                            if (StrictFileValidation)
                            {
                                throw new Exception($"Bad data: {moduleMap.ToVersion} != {toVersion} in {moduleName}");
                            }
                            _logging.TraceWarning($"Bad data: {moduleMap.ToVersion} != {toVersion} in {moduleName}", GetType(), 
                                                  nameof(GetFirmwareMap));
                            continue;
                        }
                        moduleMap.FromVersions.Add(fromVersion);
                    }

                    // Maps keyed by configId are added before the module-wide map, and a product
                    // can contribute both kinds.
                    if (configIdMaps.Count > 0)
                    {
                        /// use configid
                        ssdDriveFirmwareData.AddMaps(moduleName, configIdMaps.Values.ToList());
                    }

                    // With no mapping lacking a configId, only the configId maps are added; in
                    // both branches the loop over OEM entries ends here.
                    if (moduleMap == null)
                    {
                        break;
                    }
                    ssdDriveFirmwareData.AddMap(moduleName, moduleMap);
                    break;
                }              
            }

            return ssdDriveFirmwareData;
        }

        #endregion

        #region Public Ssd FW Tools Methods

        /// <summary>
        /// Retrieves the firmware tools Info
        /// </summary>
        /// <returns></returns>
        public List<SsdFirmwareTool> GetFirmwareTools()
        {
            // The same null or rootless check applies to the tools document.
            XmlDocument xml = _configurationSource.GetFirmwareTools();
            if (xml?.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            XmlController xmlController = new XmlController();
            List<SsdFirmwareTool> ssdFirmwareTools = new List<SsdFirmwareTool>() { };

            string name = null;
            string nameResourceId = null;
            string strGuid = null;
            Guid guid = Guid.Empty;
            AdditionalUpdateMessages? eolToolPresentMsgId = null;
            AdditionalUpdateMessages toolNotPresentMsgId = default(AdditionalUpdateMessages);
            AdditionalUpdateMessages firmwareUpdateAvailableMsgId = default(AdditionalUpdateMessages);
            Intel.DSA.CommonCore.Models.LaunchMessages launchMsgId = default(Intel.DSA.CommonCore.Models.LaunchMessages);
            string dsaId = null;
            SsdFirmwareToolStatus firmwareToolStatus = default(SsdFirmwareToolStatus);

            // Each child of the root is one tool row. Every element named below must be readable,
            // or the row is rejected in strict mode or skipped with a warning otherwise.
            foreach (XmlNode row in xml.DocumentElement)
            {
                if (!xmlController.ReadStringValue(row["Name"], ref name))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("Missing element Name");
                    }
                    _logging.TraceWarning("Missing element Name", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                if (!xmlController.ReadStringValue(row["NameResourceId"], ref nameResourceId))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("Missing element NameResourceId");
                    }
                    _logging.TraceWarning("Missing element NameResourceId", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                if (!xmlController.ReadStringValue(row["Guid"], ref strGuid))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("Missing element Guid");
                    }
                    _logging.TraceWarning("Missing element Guid", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                // The Guid text must parse as a GUID; a parse failure is treated like a missing
                // element.
                try
                {
                    guid = new Guid(strGuid);
                }
                catch
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception($"Invalid GUID: {strGuid}");
                    }
                    _logging.TraceWarning("Missing element Guid", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                // eolToolPresentMsgId is nullable, unlike the other message ids, so the value read
                // here may be null.
                if (!xmlController.ReadAdditionalUpdateMessagesValue(row["EolToolPresentMsgId"], ref eolToolPresentMsgId))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("Missing element EolToolPresentMsgId");
                    }
                    _logging.TraceWarning("Missing element EolToolPresentMsgId", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                if (!xmlController.ReadAdditionalUpdateMessagesValue(row["ToolNotPresentMsgId"], ref toolNotPresentMsgId))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("Missing element ToolNotPresentMsgId");
                    }
                    _logging.TraceWarning("Missing element ToolNotPresentMsgId", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                if (!xmlController.ReadAdditionalUpdateMessagesValue(row["FirmwareUpdateAvailableMsgId"], ref firmwareUpdateAvailableMsgId))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("Missing element FirmwareUpdateAvailableMsgId");
                    }
                    _logging.TraceWarning("Missing element FirmwareUpdateAvailableMsgId", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                // LaunchMessages.Default is passed as an extra argument to the reader.
                if (!xmlController.ReadLaunchMessagesValue(row["LaunchMsgId"], ref launchMsgId, Intel.DSA.CommonCore.Models.LaunchMessages.Default))
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("Missing element LaunchMsgId");
                    }
                    _logging.TraceWarning("Missing element LaunchMsgId", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                SsdFirmwareTool ssdFirmwareTool = new SsdFirmwareTool()
                {
                    Name = name,
                    NameResourceId = nameResourceId,
                    Guid = guid,
                    EolToolPresentMsgId = eolToolPresentMsgId,
                    ToolNotPresentMsgId = toolNotPresentMsgId,
                    FirmwareUpdateAvailableMsgId = firmwareUpdateAvailableMsgId,
                    LaunchMessageId = launchMsgId
                };

                // The tool object already exists at this point, but it is only added to the result
                // after its SupportedOses have been checked.
                if (row["SupportedOses"] == null)
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("Missing element SupportedOses");
                    }
                    _logging.TraceWarning("Missing element SupportedOses", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                // Each child of SupportedOses becomes one SsdFirmwareToolOs. A child missing DsaId
                // or Status drops only that OS entry when not strict, and the rest of the tool is
                // kept.
                foreach (XmlNode supportedOsNode in row["SupportedOses"].ChildNodes)
                {
                    if (!xmlController.ReadStringValue(supportedOsNode["DsaId"], ref dsaId))
                    {
                        if (StrictFileValidation)
                        {
                            throw new Exception("Missing element DsaId");
                        }
                        _logging.TraceWarning("Missing element DsaId", GetType(), nameof(GetFirmwareTools));
                        continue;
                    }

                    if (!xmlController.ReadSsdFirmwareToolStatusValue(supportedOsNode["Status"], ref firmwareToolStatus))
                    {
                        if (StrictFileValidation)
                        {
                            throw new Exception("Missing element Status");
                        }
                        _logging.TraceWarning("Missing element Status", GetType(), nameof(GetFirmwareTools));
                        continue;
                    }

                    SsdFirmwareToolOs ssdFirmwareToolOs = new SsdFirmwareToolOs()
                    {
                        DsaId = dsaId,
                        Status = firmwareToolStatus
                    };

                    ssdFirmwareTool.SupportedOses.Add(ssdFirmwareToolOs);
                }

                // A tool with no usable OS entries is rejected, even if its SupportedOses element
                // was present.
                if (ssdFirmwareTool.SupportedOses.Count == 0)
                {
                    if (StrictFileValidation)
                    {
                        throw new Exception("No Suppported OSes");
                    }
                    _logging.TraceWarning("No Suppported OSes", GetType(), nameof(GetFirmwareTools));
                    continue;
                }

                ssdFirmwareTools.Add(ssdFirmwareTool);
            }

            // An empty result always throws, whatever StrictFileValidation is. So a lenient run
            // that skips every row still fails here.
            if (ssdFirmwareTools.Count == 0)
            {
                throw new Exception("No firmware tools found");
            }

            return ssdFirmwareTools;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Extracts a model from a fully qualified model
        /// </summary>
        /// <param name="fullModel"></param>
        /// <returns></returns>
        private string ExtractModel(string fullModel)
        {
            // An IndexOf of 0 means the text starts with the prefix, ignoring case. The prefix and
            // its trailing space (six characters) are removed, so a prefix followed by "X1"
            // returns "X1". A prefix found later in the text, or no prefix at all, leaves the text
            // unchanged.
            if (fullModel.IndexOf("Intel ", System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return fullModel.Substring("Intel ".Length);
            }
            return fullModel;
        }

        #endregion
    }
}
