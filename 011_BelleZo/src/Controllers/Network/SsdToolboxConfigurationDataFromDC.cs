/*
 * Downloads two XML documents from the URIs given at construction and turns them into
 * drive-detection data and firmware-update maps. GetSsdDriveData walks Product elements and emits
 * one drive per usable Model child, carrying the product's module and marketing names.
 * GetSsdFirmwareMap walks the Products under the root's first child and keeps only each product's
 * first OEM named Generic. It groups that OEM's From_FW/To_FW pairs into maps, each with a single
 * target version. Both methods block on the download, throw on a missing root element or on data
 * that breaks the expected shape, and fetch afresh on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers.DownloadCenter;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers.Network
{
    public class SsdToolboxConfigurationDataFromDC : ISsdToolboxConfigurationDataSource
    {
        private readonly Uri _driveDetectUri;
        private readonly Uri _firmwareMappingUri;

        public SsdToolboxConfigurationDataFromDC(Uri driveDetectUri, Uri firmwareMappingUri)
        {
            _driveDetectUri = driveDetectUri;
            _firmwareMappingUri = firmwareMappingUri;
        }

        public SsdDriveData GetSsdDriveData()
        {
            var document = Download.DownloadXml(_driveDetectUri).Result;
            if (document.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            var xmlController = new XmlController();

            var ssdDriveData = new SsdDriveData();
            foreach (XmlNode productNode in document.DocumentElement.ChildNodes)
            {
                // Comments and any element not named Product are skipped, so other top-level
                // elements in the file are ignored.
                if (productNode.NodeType == XmlNodeType.Comment
                    ||
                    productNode.Name != "Product")
                {
                    continue;
                }

                // A product without a readable module name throws rather than being skipped, so
                // one bad product fails the whole document.
                if (!xmlController.ReadStringValue(productNode["Details"]["ModuleName"], out var moduleName))
                {
                    throw new Exception("Bad data in Details/ModuleName");
                }

                // The marketing name is optional; its read result is ignored, and it becomes the
                // default name for each model below.
                xmlController.ReadStringValue(productNode["Marketing"], out var marketingName);

                foreach (XmlNode subnode in productNode.ChildNodes)
                {
                    // A child is kept only when it is named Model and has both an oem attribute
                    // and text; anything else, including the product's Details and Marketing
                    // children, is passed over.
                    if (subnode.Name != "Model"
                        ||
                        !xmlController.ReadStringAttribute(subnode, "oem", out var oem)
                        ||
                        !xmlController.ReadStringValue(subnode, out var fullModel)
                        )
                    {
                        continue;
                    }

                    var model = ExtractModel(fullModel);
                    if (model == null)
                    {
                        continue;
                    }

                    xmlController.ReadStringAttribute(subnode, "configId", out var configId);
                    // Example: with product marketing name A, a model whose marketingOverride is B
                    // gets B, while a model without the attribute gets A through the
                    // null-coalescing fallback.
                    xmlController.ReadStringAttribute(subnode, "marketingOverride", out var thisRecordNameOverride);

                    var ssdDrive = new SsdDrive
                    {
                        ConfigId = configId,
                        MarketingName = thisRecordNameOverride ?? marketingName,
                        Model = model,
                        ModuleName = moduleName,
                        Oem = oem,
                    };

                    ssdDriveData.AddDrive(ssdDrive);
                }
            }

            return ssdDriveData;
        }

        public SsdDriveFirmwareData GetSsdFirmwareMap()
        {
            var document = Download.DownloadXml(_firmwareMappingUri).Result;
            if (document.DocumentElement == null)
            {
                throw new Exception("Malformed XML");
            }

            var xmlController = new XmlController();

            var ssdDriveFirmwareData = new SsdDriveFirmwareData();

            // Only the first child of the root is read; its Products element supplies the
            // products, and any further root children are ignored.
            foreach (XmlNode productNode in document.DocumentElement.ChildNodes[0]["Products"])
            {
                if (!xmlController.ReadStringAttribute(productNode, "Name", out var moduleName))
                {
                    // Not sure what products without name would be.
                    continue;
                }

                // This one module name is dropped outright, compared without regard to case.
                if (moduleName.Equals("JayCrest", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                foreach (XmlNode oemNode in productNode["OEMS"])
                {
                    if (!xmlController.ReadStringAttribute(oemNode, "Name", out var oem)
                        ||
                        !oem.Equals("Generic", StringComparison.InvariantCultureIgnoreCase)
                        )
                    {
                        // OEM here is an OEM that uses this product. The "Generic" is most notable.
                        continue;
                    }

                    // First case is without configId, since this is the format so far, it applies to all the products.
                    FirmwareMap singleFirmwareMap = null;

                    // Second case is with configId, it applies to only the same product with the same configId. Can be multiple.
                    var firmwareMaps = new Dictionary<string, FirmwareMap>();

                    // Example: entries A→C and B→C without configId build one map from [A, B] to
                    // C. With configId 1 on both, they build one map keyed 1 instead. A further
                    // entry D→E under the same key throws, and so does one without a key next to
                    // the first pair.
                    foreach (XmlNode firmwareMappingNode in oemNode["Firmware_Mappings"])
                    {
                        // Entries missing either From_FW or To_FW text are passed over without
                        // error.
                        if (!xmlController.ReadStringValue(firmwareMappingNode["From_FW"], out var fromFirmware) ||
                            !xmlController.ReadStringValue(firmwareMappingNode["To_FW"], out var toFirmware))
                        {
                            // Spare record
                            continue;
                        }

                        if (!xmlController.ReadStringAttribute(firmwareMappingNode, "configId", out var configId))
                        {
                            // First case.
                            if (singleFirmwareMap == null)
                            {
                                // This is the first config ID less firmware map. Swell, let's record it.
                                singleFirmwareMap = new FirmwareMap
                                {
                                    ModuleName = moduleName,
                                    ConfigId = configId,
                                    ToVersion = toFirmware,
                                };
                                singleFirmwareMap.FromVersions.Add(fromFirmware);
                            }
                            else
                            {
                                // This shouldn't really happen, but a firmware mapping entry may have more from firmware statements. Let's very that schema format doesn't change without us noticing. External file may be malformed or exploited.
                                if (singleFirmwareMap.ToVersion != toFirmware)
                                {
                                    throw new Exception("Unexpected data");
                                }

                                singleFirmwareMap.FromVersions.Add(fromFirmware);
                            }
                        }
                        else
                        {
                            // Second case.
                            if (firmwareMaps.ContainsKey(configId))
                            {
                                // Sanity check
                                if (firmwareMaps[configId].ToVersion != toFirmware)
                                {
                                    throw new Exception("Unexpected data");
                                }

                                firmwareMaps[configId].FromVersions.Add(fromFirmware);
                            }
                            else
                            {
                                var firmwareMap = new FirmwareMap
                                {
                                    ModuleName = moduleName,
                                    ConfigId = configId,
                                    ToVersion = toFirmware,
                                };
                                firmwareMap.FromVersions.Add(fromFirmware);
                                firmwareMaps.Add(configId, firmwareMap);
                            }
                        }

                        // This is checked after every entry, so the parse stops as soon as keyed
                        // and unkeyed entries both appear under one OEM, whichever came first.
                        if (firmwareMaps.Count > 0 && singleFirmwareMap != null)
                        {
                            // Schema violation.
                            throw new Exception("Unexpected data");
                        }
                    }

                    // Keyed maps take precedence when present; otherwise the single unkeyed map is
                    // added, and an OEM with no usable entries adds nothing. Every branch ends the
                    // loop after the first Generic OEM, so any later OEM nodes of the product are
                    // ignored.
                    if (firmwareMaps.Count > 0)
                    {
                        ssdDriveFirmwareData.AddMaps(moduleName, firmwareMaps.Values.ToList());
                        break; // We're done here.
                    }

                    if (singleFirmwareMap == null)
                    {
                        break;
                    }

                    ssdDriveFirmwareData.AddMap(moduleName, singleFirmwareMap);
                    break;
                }
            }

            return ssdDriveFirmwareData;
        }

        private string ExtractModel(string fullModel)
        {
            // Strips the fixed prefix in the literal only when it starts the string, in any case.
            // Example: the prefix followed by a model code yields just the code, while the same
            // text later in the string is left in place.
            if (fullModel.IndexOf("Intel ", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return fullModel.Substring("Intel ".Length);
            }

            return fullModel;
        }
    }
}
