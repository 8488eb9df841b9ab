using System.Collections.Generic;
using System.Linq;
using Intel.DSA.CommonCore.Models;

namespace BelleZo.Models
{
    /// <summary>
    /// A node of SystemGather.xml: a report section, a device or a property, with the queries that give its name and value.
    /// </summary>
    public class SystemGatherNode
    {
        public SystemReportCategory Category { get; set; }
        public SystemGatherNodeType Type { get; set; }
        public SystemGatherNodeWmiFilterType WmiFilterType { get; set; }
        public SystemGatherNodeFilterMatch FilterMatch { get; set; }
        public string WmiNamespace { get; set; } = "root\\CIMV2";
        public string WmiInstance { get; set; }
        public bool Placeholder { get; set; }
        public bool Expanded { get; set; }
        public string WmiClass;
        public bool Virtual;
        public bool NameOnly;
        public string FilterProperty;
        public string FilterValue;
        public bool VariableValue;
        public bool ExcludeFromReport;
        public SystemGatherQuery NameQuery { get; private set; } = new SystemGatherQuery();
        public SystemGatherQuery ValueQuery { get; private set; } = new SystemGatherQuery();
        public List<SystemGatherNode> Children { get; private set; } = new List<SystemGatherNode>();

        /// <summary>
        /// Adds an empty child node and returns it.
        /// </summary>
        public SystemGatherNode AddNewChildNode()
        {
            var node = new SystemGatherNode();
            Children.Add(node);
            return node;
        }

        /// <summary>
        /// Returns a copy of this node, its queries and its children.
        /// </summary>
        public SystemGatherNode DeepCopy()
        {
            var copy = (SystemGatherNode)MemberwiseClone();
            copy.NameQuery = NameQuery.DeepCopy();
            copy.ValueQuery = ValueQuery.DeepCopy();
            copy.Children = Children.Select(child => child.DeepCopy()).ToList();
            return copy;
        }
    }
}
