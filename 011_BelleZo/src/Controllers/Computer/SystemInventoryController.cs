using System.Linq;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;

namespace BelleZo.Controllers.Computer
{
    /// <summary>
    /// Builds the system inventory (the tree of the system report) by running the queries of SystemGather.xml.
    /// </summary>
    public class SystemInventoryController : LoggingBaseClass
    {
        private readonly ISystemInformation _systemInformation;
        private readonly uint? _intelSystemId;
        private readonly uint _telemetrySessionId;

        /// <summary>
        /// Gets the system inventory.
        /// </summary>
        public SystemInventory SystemInventory { get; private set; }

        /// <summary>
        /// Initializes a controller that gathers a new inventory of this computer.
        /// </summary>
        public SystemInventoryController(ISystemInformation systemInformation, uint? intelSystemId, uint telemetrySessionId)
        {
            _systemInformation = systemInformation;
            _intelSystemId = intelSystemId;
            _telemetrySessionId = telemetrySessionId;
        }

        /// <summary>
        /// Initializes a controller over an inventory gathered before.
        /// </summary>
        public SystemInventoryController(SystemInventory systemInventory, uint telemetrySessionId)
        {
            SystemInventory = systemInventory;
            _telemetrySessionId = telemetrySessionId;
        }

        /// <summary>
        /// Loads SystemGather.xml and runs its queries into a new inventory.
        /// </summary>
        /// <returns>True if SystemGather.xml was loaded, otherwise false.</returns>
        public bool PopulateInventory()
        {
            TraceMethodStart();
            var systemGatherController = new SystemGatherController(_systemInformation, _intelSystemId);
            if (!systemGatherController.LoadFromXmlFile(_telemetrySessionId))
            {
                TraceMethodEnd(false);
                return false;
            }
            SystemInventory = new SystemInventory();
            foreach (var node in systemGatherController.SystemGather.RootNode.Children)
            {
                AddNode(systemGatherController, node, SystemInventory.RootNode);
            }
            TraceMethodEnd(true);
            return true;
        }

        /// <summary>
        /// Adds a device that the inventory lacks to its category, with the name, ID and manufacturer the device layer gives.
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <param name="category">Category name, e.g. Graphics</param>
        /// <returns>The device's node.</returns>
        public SystemInventoryNode AddMissingProduct(string deviceId, string category)
        {
            var device = new MutableDevice(deviceId);
            var categoryNode = SystemInventory.RootNode.Children.Find(n => n.Category == category);
            if (categoryNode == null)
            {
                categoryNode = SystemInventory.RootNode.AddNewChildNode();
                categoryNode.Category = category;
                categoryNode.Name = SystemGatherController.ExecuteResourcesQuery(category);
                categoryNode.NameOnly = true;
            }
            var deviceNode = categoryNode.AddNewChildNode();
            deviceNode.Category = category;
            deviceNode.Name = device.Name ?? device.Description ?? deviceId;
            deviceNode.NameOnly = true;
            deviceNode.NodeExternallyAdded = true;
            AddValueNode(deviceNode, "PNPDeviceID", device.DeviceId);
            AddValueNode(deviceNode, "Manufacturer", device.Manufacturer);
            return deviceNode;
        }

        /// <summary>
        /// Gets the system manufacturer of the inventory's computer, or null.
        /// </summary>
        public static string GetSystemManufacturer(SystemInventory systemInventory)
        {
            return GetComputerValue(systemInventory, "ComputerSystemManufacturer");
        }

        /// <summary>
        /// Gets the motherboard manufacturer of the inventory's computer, or null.
        /// </summary>
        public static string GetMotherboardManufacturer(SystemInventory systemInventory)
        {
            return GetComputerValue(systemInventory, "ComputerBaseBoardManufacturer");
        }

        private static string GetComputerValue(SystemInventory systemInventory, string resourceKey)
        {
            var computer = systemInventory?.RootNode.Children.Find(n => n.Category == "Computer")?.Children.FirstOrDefault();
            return computer?.Children.Find(n => n.ResourceKey == resourceKey)?.Value;
        }

        private static void AddValueNode(SystemInventoryNode parent, string resourceKey, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                var node = parent.AddNewChildNode();
                node.ResourceKey = resourceKey;
                node.Name = SystemGatherController.ExecuteResourcesQuery(resourceKey);
                node.Category = parent.Category;
                node.Value = value;
            }
        }

        /// <summary>
        /// Adds the inventory node of a SystemGather node and its children. Placeholders of class instances, and
        /// values that no query found, are left out; a virtual node adds its children to its parent.
        /// </summary>
        private static void AddNode(SystemGatherController systemGatherController, SystemGatherNode gatherNode, SystemInventoryNode parent)
        {
            if (gatherNode.Placeholder)
            {
                return;
            }
            var node = parent;
            if (!gatherNode.Virtual)
            {
                string value = gatherNode.NameOnly ? null : systemGatherController.ExecuteQuery(gatherNode, gatherNode.ValueQuery);
                if (!gatherNode.NameOnly && string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                node = parent.AddNewChildNode();
                node.ResourceKey = gatherNode.NameQuery.ResourceKey;
                node.Name = systemGatherController.ExecuteQuery(gatherNode, gatherNode.NameQuery);
                node.Category = gatherNode.Category.ToString();
                node.Value = value;
                node.NameOnly = gatherNode.NameOnly;
                node.IsValueVariable = gatherNode.VariableValue;
                node.ExcludeFromReport = gatherNode.ExcludeFromReport;
            }
            foreach (var child in gatherNode.Children)
            {
                AddNode(systemGatherController, child, node);
            }
        }
    }
}
