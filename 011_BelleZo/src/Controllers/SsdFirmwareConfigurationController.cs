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
        private readonly ISsdFirmwareConfigurationSource _configurationSource;

        public SsdFirmwareConfigurationController(ISsdFirmwareConfigurationSource configurationSource)
        {
            _configurationSource = configurationSource;
        }

        public async System.Threading.Tasks.Task<SsdDriveData> GetDriveData(SsdToolboxConfiguration ssdToolboxConfiguration)
        {
            var xml = await _configurationSource.GetDriveDetect(ssdToolboxConfiguration);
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
                    if (!xmlController.ReadStringAttribute(productModel, "oem", out oem, null) ||
                        !xmlController.ReadStringValue(productModel, out fullModel))
                    {
                        continue;
                    }

                    var model = ExtractModel(fullModel);
                    if (model == null)
                    {
                        continue;
                    }

                    string configId;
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
            foreach (XmlNode products in xml.DocumentElement.ChildNodes[0]["Products"])
            {
                string name;
                if (!xmlController.ReadStringAttribute(products, "Name", out name, null))
                {
                    continue;
                }

                if (name.Equals("JayCrest", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                foreach (XmlNode oems in products["OEMS"])
                {
                    string oemName;
                    if (!xmlController.ReadStringAttribute(oems, "Name", out oemName, null))
                    {
                        continue;
                    }

                    if (!oemName.Equals("Generic", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    var all = new Dictionary<string, FirmwareMap>();
                    FirmwareMap all1 = null;

                    foreach (XmlNode firmwareMappings in oems["Firmware_Mappings"])
                    {
                        string fromVersion;
                        string toVersion;
                        if (xmlController.ReadStringValue(firmwareMappings["From_FW"], out fromVersion) &&
                            xmlController.ReadStringValue(firmwareMappings["To_FW"], out toVersion))
                        {
                            string configId;
                            if (!xmlController.ReadStringAttribute(firmwareMappings, "configId", out configId, null))
                            {
                                if (all1 == null)
                                {
                                    all1 = new FirmwareMap
                                    {
                                        ModuleName = name,
                                        ConfigId = configId,
                                        ToVersion = toVersion
                                    };
                                    all1.FromVersions.Add(fromVersion);
                                }
                                else
                                {
                                    if (all1.ToVersion != toVersion)
                                    {
                                        throw new Exception("Unexpected data");
                                    }
                                    all1.FromVersions.Add(fromVersion);
                                }
                            }
                            else
                            {
                                if (all.ContainsKey(configId))
                                {
                                    if (all[configId].ToVersion != toVersion)
                                    {
                                        throw new Exception("Unexpected data");
                                    }
                                    all[configId].FromVersions.Add(fromVersion);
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
                                    all.Add(configId, firmwareMap);
                                }
                            }
                            if (all.Count > 0 && all1 != null)
                            {
                                throw new Exception("Unexpected data");
                            }
                        }
                    }

                    if (all.Count > 0)
                    {
                        ssdDriveFirmwareData.AddMaps(name, all.Values.ToList());
                    }
                    else if (all1 != null)
                    {
                        ssdDriveFirmwareData.AddMap(name, all1);
                    }
                    break;
                }
            }

            return ssdDriveFirmwareData;
        }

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
