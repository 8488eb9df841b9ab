/*
 * Holds a tree of named inventory entries. Each SystemInventoryNode has a name, category, optional
 * value, display flags and child nodes, and SystemInventory owns the root node. Clone copies a
 * node with all its descendants, and AddNewChildNode grows the tree one node at a time.
 * SystemInventoryException carries a name, value and remove-parent flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    public class SystemInventoryNode
    {
        public String ResourceKey { get; set; }
        public String Name { get; set; }
        public String Category { get; set; }
        public String Value { get; set; }
        public Boolean NameOnly { get; set; }
        public Boolean IsValueVariable { get; set; }
        public Boolean ExcludeFromReport { get; set; }
        public Boolean NodeExternallyAdded { get; set; }
        
        public List<SystemInventoryNode> Children { get; }
        ///<summary>Default Constructor</summary>
        public SystemInventoryNode()
        {
            Children = new List<SystemInventoryNode>();
        }

        /// <summary>
        /// Deep copy: the string fields get new instances and each child is cloned recursively. A
        /// NameOnly node's clone leaves Value null, and ResourceKey is not carried over.
        /// </summary>
        public SystemInventoryNode Clone()
        {
            SystemInventoryNode clone = new SystemInventoryNode()
            {
                Name = this.Name == null ? null : String.Copy(this.Name),
                Category = this.Category == null ? null : String.Copy(this.Category)
            };

            if (!this.NameOnly)
                clone.Value = this.Value == null ? null : String.Copy(this.Value);

            clone.NameOnly = this.NameOnly;
            clone.IsValueVariable = this.IsValueVariable;
            clone.ExcludeFromReport = this.ExcludeFromReport;
            clone.NodeExternallyAdded = this.NodeExternallyAdded;

            foreach (SystemInventoryNode node in this.Children)
                clone.Children.Add(node.Clone());

            return clone;
        }

        /// <summary>
        /// Appends an empty child and returns it, so the caller fills the node in after it is
        /// already in the tree.
        /// </summary>
        public SystemInventoryNode AddNewChildNode()
        {
            SystemInventoryNode node = new SystemInventoryNode();
            Children.Add(node);
            return node;
        }
    }

    [DataContract]
    public class SystemInventory
    {
        [DataMember]
        public SystemInventoryNode RootNode { get; private set; }
        public SystemInventory()
        {
            // A new inventory always starts with one empty root node.
            RootNode = new SystemInventoryNode();
        }
    }

    public class SystemInventoryException
    {
        public String Name;
        public String Value;
        public Boolean RemoveParent;
        public SystemInventoryException()
        {
        }
    }
}
