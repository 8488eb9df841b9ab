/*
 * Turns a MutableSystemComponent into a serializable SystemComponent whose setters are private and
 * whose attributes sit in a read-only collection. The mutable form is built first and converted
 * once. Later edits to its attribute list do not reach the converted copy's list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    [DataContract]
    public class SystemComponent
    {
        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public UpdateStatus UpdateStatus { get; private set; }

        [DataMember]
        public int UpdateId { get; private set; }

        [DataMember]
        public bool ShowGraphicsOemCustomizedMessage { get; private set; }

        [DataMember]
        public ReadOnlyCollection<ComponentAttribute> Attributes { get; private set; }

        public SystemComponent(MutableSystemComponent systemComponent)
        {
            if (systemComponent == null)
            {
                // A null source throws NullReferenceException here, before any member is read.
                throw new NullReferenceException();
            }
            Name = systemComponent.Name;
            UpdateStatus = systemComponent.UpdateStatus;
            UpdateId = systemComponent.UpdateId;
            ShowGraphicsOemCustomizedMessage = systemComponent.ShowGraphicsOemCustomizedMessage;

            // Each mutable attribute becomes a new ComponentAttribute in a fresh list sized to the
            // source count; ResourceKey is not carried over.
            List<ComponentAttribute> attributes = new List<ComponentAttribute>(systemComponent.Attributes.Count);
            foreach (MutableComponentAttribute attribute in systemComponent.Attributes)
            {
                attributes.Add(new ComponentAttribute(attribute));
            }
            Attributes = new ReadOnlyCollection<ComponentAttribute>(attributes);
        }
    }

    public class MutableSystemComponent
    {
        public string ResourceKey { get; set; }

        public string Name { get; set; }

        public UpdateStatus UpdateStatus { get; set; }

        public int UpdateId { get; set; }

        public bool ShowGraphicsOemCustomizedMessage { get; set; }

        public List<MutableComponentAttribute> Attributes { get; }

        public MutableSystemComponent()
        {
            Attributes = new List<MutableComponentAttribute>();
        }
    }
}
