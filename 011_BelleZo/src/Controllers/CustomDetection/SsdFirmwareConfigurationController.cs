using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelleZo.Models;
using BelleZo.Interfaces;
using Intel.DSA.CommonCore.Controllers;
using System.Xml;

namespace BelleZo.Controllers.CustomDetection
{
    /// <summary>
    /// Parses the two SSD Toolbox XML documents into lookup models.
    /// </summary>
    public class SsdFirmwareConfigurationController : ISsdFirmwareConfiguration
    {
        private readonly ISsdFirmwareConfigurationSource _configurationSource;

        public SsdFirmwareConfigurationController(ISsdFirmwareConfigurationSource configurationSource)
        {
            this._configurationSource = configurationSource;
        }

        /// <summary>
        /// Expects root children named Product, each with a Name child element and Model children.
        /// A Product without a readable Name aborts the whole parse. A Model without an oem
        /// attribute or text is skipped.
        /// </summary>
        public async Task<SsdDriveData> GetDriveData(SsdToolboxConfiguration ssdToolboxConfiguration)
        {
            var driveDetectXml = await this._configurationSource.GetDriveDetect(ssdToolboxConfiguration);
            if (driveDetectXml?.DocumentElement == null)
                throw new System.Exception("Malformed XML");

            var controller = new XmlController();

            var driveData = new SsdDriveData();

            foreach (XmlNode driveNode in driveDetectXml.DocumentElement.ChildNodes)
            {
                if (driveNode.NodeType == XmlNodeType.Comment)
                    continue;

                if (driveNode.Name != "Product")
                    continue;

                if (!controller.ReadStringValue(driveNode["Name"], out string moduleName))
                    throw new System.Exception("Bad data in Name");

                foreach (XmlNode modelNode in driveNode.ChildNodes)
                {
                    if (modelNode.Name != "Model")
                        continue;

                    // The oem attribute is required because IsIntelOem depends on it.
                    if (!controller.ReadStringAttribute(modelNode, "oem", out string oem, null))
                        continue;

                    if (!controller.ReadStringValue(modelNode, out string model))
                        continue;

                    // Strips a leading "Intel " so the key matches the product part of the device
                    // id, e.g. "Intel ABC123" becomes "ABC123".
                    var prefix = ExtractModel(model);
                    if (prefix == null)
                        continue;

                    // Both attributes are optional and stay null when absent.
                    controller.ReadStringAttribute(modelNode, "configId", out string configId, null);
                    controller.ReadStringAttribute(modelNode, "Marketing", out string marketingName, null);

                    var drive = new SsdDrive() { ConfigId = configId, ModelMarketingName = marketingName, Model = prefix, ProductModuleName = moduleName, Oem = oem };
                    // Throws when the same model and config id appear again with different data,
                    // which aborts the whole parse.
                    driveData.AddDrive(drive);
                }
            }

            return driveData;
        }

        /// <summary>
        /// Reads Products from the first child of the root. For each product, only the first
        /// Generic OEM block is used. It yields one map per configId plus at most one fallback map
        /// without a configId.
        /// </summary>
        public async Task<SsdDriveFirmwareData> GetFirmwareMap(SsdToolboxConfiguration ssdToolboxConfiguration)
        {
            var firmwareMappingXml = await this._configurationSource.GetFirmwareMapping(ssdToolboxConfiguration);
            if (firmwareMappingXml?.DocumentElement == null)
                throw new System.Exception("Malformed XML");

            var controller = new XmlController();

            var firmwareData = new SsdDriveFirmwareData();

            // Only the first child of the root is read, and it must be an element holding
            // Products.
            var mappingContainerNode = firmwareMappingXml.DocumentElement.ChildNodes[0] as XmlElement; // toolbox
            foreach (XmlNode productNode in mappingContainerNode["Products"])
            {
                if (!controller.ReadStringAttribute(productNode, "Name", out string moduleName, null))
                    continue;

                // Products with this name are skipped entirely.
                if (moduleName.Equals("JayCrest", System.StringComparison.OrdinalIgnoreCase))
                    continue;

                foreach (XmlNode oemNode in productNode["OEMS"])
                {
                    if (!controller.ReadStringAttribute(oemNode, "Name", out string oem, null))
                        continue;

                    // Only the Generic block is read, which matches SsdDrive.IsIntelOem.
                    if (!oem.Equals("Generic", System.StringComparison.OrdinalIgnoreCase))
                        continue;

                    var configIds = new Dictionary<string, FirmwareMap>();

                    FirmwareMap fallback = null;

                    foreach (XmlNode mappingNode in oemNode["Firmware_Mappings"])
                    {
                        if (!controller.ReadStringValue(mappingNode["From_FW"], out string fromFw))
                            continue;

                        if (!controller.ReadStringValue(mappingNode["To_FW"], out string toFw))
                            continue;

                        if (controller.ReadStringAttribute(mappingNode, "configId", out string configId, null))
                        {
                            // Rows that share a configId must share To_FW, or the whole parse
                            // throws. For example, configId X with A to C and B to C becomes one
                            // map {A, B} to C.
                            if (configIds.ContainsKey(configId))
                            {
                                if (configIds[configId].ToVersion != toFw)
                                {
                                    throw new System.Exception("Unexpected data");
                                }

                                configIds[configId].FromVersions.Add(fromFw);
                            }
                            else
                            {
                                var map = new FirmwareMap() { ModuleName = moduleName, ConfigId = configId, ToVersion = toFw };
                                map.FromVersions.Add(fromFw);

                                configIds.Add(configId, map);
                            }
                        }
                        else
                        {
                            // this is the block which contains ALL from versions that are unknown

                            if (fallback == null)
                            {
                                fallback = new FirmwareMap() { ModuleName = moduleName, ConfigId = null, ToVersion = toFw };
                                fallback.FromVersions.Add(fromFw);
                            }
                            else
                            {
                                // The fallback rows follow the same rule and must share a single
                                // target version.
                                if (fallback.ToVersion != toFw)
                                {
                                    throw new System.Exception("Unexpected data");
                                }

                                fallback.FromVersions.Add(fromFw);
                            }
                        }
                    }

                    // Explicitly mapped configIds
                    if (configIds.Count > 0)
                        firmwareData.AddMaps(moduleName, configIds.Values.ToList());

                    // Either way the OEM loop ends here, so later Generic blocks of the same
                    // product are ignored.
                    if (fallback == null)
                        break;

                    // The fallback is appended after the explicit maps, so it is always the last
                    // map for the module.
                    firmwareData.AddMap(moduleName, fallback);
                    break;
                }
            }

            return firmwareData;
        }
            
        /// <summary>
        /// A leading "Intel " (any case) is removed. Any other text is returned unchanged, never
        /// null.
        /// </summary>
        private string ExtractModel(string fullModel)
        {
            if (fullModel.IndexOf("Intel ", System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return fullModel.Substring("Intel ".Length);
            }
            else
            {
                return fullModel;
            }
        }
    }
}
