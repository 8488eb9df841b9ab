/*
 * Turns two XML configuration documents, fetched through an injected source, into the drive
 * catalogue and firmware map used for SSD detection. GetDriveData reads Product elements and their
 * Model children into SsdDriveData, stripping a vendor prefix from each model text. GetFirmwareMap
 * walks products and the Generic OEM entry of each, grouping From/To firmware mappings either as
 * one map per product or as one map per configId. Entries with missing fields are skipped, while
 * inconsistent mappings and a missing root element raise exceptions.
 */
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using BelleZo.Interfaces;
using Intel.DSA.CrossCommonCore.Controllers;
using BelleZo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BelleZo.Controllers
{
    public class SsdFirmwareConfigurationController : ISsdFirmwareConfiguration
    {
        /// <summary>
        /// Supplies the raw XmlDocument for both the drive list and the firmware mapping.
        /// </summary>
        private readonly ISsdFirmwareConfigurationSource _configurationSource;

        public SsdFirmwareConfigurationController(ISsdFirmwareConfigurationSource configurationSource)
        {
            _configurationSource = configurationSource;
        }

        public async System.Threading.Tasks.Task<SsdDriveData> GetDriveData(SsdToolboxConfiguration ssdToolboxConfiguration)
        {
            var xml = await _configurationSource.GetDriveDetect(ssdToolboxConfiguration);
            // A document without a root element is rejected before any parsing.
            if (xml.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            var xmlController = new XmlController();
            var ssdDriveData = new SsdDriveData();
            foreach (XmlNode productData in xml.DocumentElement.ChildNodes)
            {
                if (productData.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }

                if (productData.Name != "Product")
                {
                    continue;
                }

                string productModuleName;
                // An unreadable product Name aborts the whole parse, whereas unusable Model
                // entries below are only skipped.
                if (!xmlController.ReadStringValue(productData["Name"], out productModuleName))
                {
                    throw new Exception("Bad data in Name");
                }

                foreach (XmlNode productModel in productData.ChildNodes)
                {
                    if (productModel.Name != "Model")
                    {
                        continue;
                    }

                    string oem;
                    string fullModel;
                    // A Model needs both an oem attribute and text, and entries lacking either are
                    // ignored.
                    if (!xmlController.ReadStringAttribute(productModel, "oem", out oem, null) ||
                        !xmlController.ReadStringValue(productModel, out fullModel))
                    {
                        continue;
                    }

                    // For example, model text made of the prefix followed by "530 Series" is
                    // stored as Model "530 Series".
                    var model = ExtractModel(fullModel);
                    if (model == null)
                    {
                        continue;
                    }

                    string configId;
                    // The results of this read and the Marketing read are not checked, so both
                    // attributes are optional on a Model.
                    xmlController.ReadStringAttribute(productModel, "configId", out configId, null);

                    string marketingName;
                    xmlController.ReadStringAttribute(productModel, "Marketing", out marketingName, null);

                    var ssdDrive = new SsdDrive
                    {
                        ConfigId = configId,
                        ModelMarketingName = marketingName,
                        Model = model,
                        ProductModuleName = productModuleName,
                        Oem = oem
                    };
                    ssdDriveData.AddDrive(ssdDrive);
                }
            }

            return ssdDriveData;
        }

        public async System.Threading.Tasks.Task<SsdDriveFirmwareData> GetFirmwareMap(SsdToolboxConfiguration ssdToolboxConfiguration)
        {
            var xml = await _configurationSource.GetFirmwareMapping(ssdToolboxConfiguration);
            if (xml.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            var xmlController = new XmlController();
            var ssdDriveFirmwareData = new SsdDriveFirmwareData();
            // The first child of the root must hold a Products element, which is indexed directly
            // without checking the node type.
            foreach (XmlNode productNode in xml.DocumentElement.ChildNodes[0]["Products"])
            {
                string name;
                if (!xmlController.ReadStringAttribute(productNode, "Name", out name, null))
                {
                    continue;
                }

                // One product name is excluded, compared ignoring case.
                if (name.Equals("JayCrest", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                foreach (XmlNode oemNode in productNode["OEMS"])
                {
                    string oemName;
                    if (!xmlController.ReadStringAttribute(oemNode, "Name", out oemName, null))
                    {
                        continue;
                    }

                    // Only the OEM entry named Generic (ignoring case) is used; the break at the
                    // end of this loop stops at the first such entry.
                    if (!oemName.Equals("Generic", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // A product's mappings must be either all without configId, collected in
                    // singleFirmwareMap, or all with configId, collected per id here.
                    var firmwareMapsByConfigId = new Dictionary<string, FirmwareMap>();
                    FirmwareMap singleFirmwareMap = null;

                    foreach (XmlNode firmwareMappingNode in oemNode["Firmware_Mappings"])
                    {
                        string fromVersion;
                        string toVersion;
                        // Mappings lacking either a From_FW or a To_FW value are skipped silently.
                        if (xmlController.ReadStringValue(firmwareMappingNode["From_FW"], out fromVersion) &&
                            xmlController.ReadStringValue(firmwareMappingNode["To_FW"], out toVersion))
                        {
                            string configId;
                            // A mapping without configId goes into the single map, whose ConfigId
                            // is whatever this failed read left in configId.
                            if (!xmlController.ReadStringAttribute(firmwareMappingNode, "configId", out configId, null))
                            {
                                if (singleFirmwareMap == null)
                                {
                                    singleFirmwareMap = new FirmwareMap
                                    {
                                        ModuleName = name,
                                        ConfigId = configId,
                                        ToVersion = toVersion
                                    };
                                    singleFirmwareMap.FromVersions.Add(fromVersion);
                                }
                                else
                                {
                                    // All unkeyed mappings must target one version. For example,
                                    // A→C then B→C gives one map with FromVersions [A, B], while a
                                    // later B→D throws.
                                    if (singleFirmwareMap.ToVersion != toVersion)
                                    {
                                        throw new Exception("Unexpected data");
                                    }
                                    singleFirmwareMap.FromVersions.Add(fromVersion);
                                }
                            }
                            else
                            {
                                // Keyed mappings follow the same rule per configId: each id
                                // collects its From versions under one shared To version.
                                if (firmwareMapsByConfigId.ContainsKey(configId))
                                {
                                    if (firmwareMapsByConfigId[configId].ToVersion != toVersion)
                                    {
                                        throw new Exception("Unexpected data");
                                    }
                                    firmwareMapsByConfigId[configId].FromVersions.Add(fromVersion);
                                }
                                else
                                {
                                    var firmwareMap = new FirmwareMap
                                    {
                                        ModuleName = name,
                                        ConfigId = configId,
                                        ToVersion = toVersion
                                    };
                                    firmwareMap.FromVersions.Add(fromVersion);
                                    firmwareMapsByConfigId.Add(configId, firmwareMap);
                                }
                            }
                            // Checked after every mapping, so mixing keyed and unkeyed entries
                            // throws in whichever order they appear.
                            if (firmwareMapsByConfigId.Count > 0 && singleFirmwareMap != null)
                            {
                                throw new Exception("Unexpected data");
                            }
                        }
                    }

                    // Per-configId maps take precedence. A product with no usable mappings adds
                    // nothing to the result.
                    if (firmwareMapsByConfigId.Count > 0)
                    {
                        ssdDriveFirmwareData.AddMaps(name, firmwareMapsByConfigId.Values.ToList());
                    }
                    else if (singleFirmwareMap != null)
                    {
                        ssdDriveFirmwareData.AddMap(name, singleFirmwareMap);
                    }
                    // Ends the OEM loop after the first Generic entry, so any later OEM nodes are
                    // never read.
                    break;
                }
            }

            return ssdDriveFirmwareData;
        }

        /// <summary>
        /// Removes the six-character vendor prefix (five letters and a space) when the text starts
        /// with it, ignoring case, and otherwise returns the text unchanged.
        /// </summary>
        private string ExtractModel(string fullModel)
        {
            if (fullModel.IndexOf("Intel ", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return fullModel.Substring("Intel ".Length);
            }

            return fullModel;
        }
    }
}
