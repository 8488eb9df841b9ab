/*
 * Takes a snapshot of a SystemComponent: name, update status and update id are copied, and each
 * attribute is wrapped in a ReadOnlyComponentAttribute inside a read-only collection, so callers
 * cannot change the component through it.
 */
namespace BelleZo.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class ReadOnlySystemComponent
    {
        #region Properties

        public string Name { get; }

        public UpdateStatus UpdateStatus { get; }

        public uint UpdateId { get; }

        public ReadOnlyCollection<ReadOnlyComponentAttribute> Attributes { get; }

        #endregion Properties

        #region Constructor

        public ReadOnlySystemComponent(SystemComponent systemComponent)
        {
            if (systemComponent is null)
            {
                throw new NullReferenceException();
            }

            this.Name = systemComponent.Name;
            this.UpdateStatus = systemComponent.UpdateStatus;
            this.UpdateId = (uint)systemComponent.UpdateId;

            // The list is sized to the source count up front; a null entry in the source still
            // yields a wrapper whose fields are all null.
            var attributes = new List<ReadOnlyComponentAttribute>(systemComponent.Attributes.Count);
            foreach (ComponentAttribute attribute in systemComponent.Attributes)
            {
                attributes.Add(new ReadOnlyComponentAttribute(attribute));
            }

            this.Attributes = new ReadOnlyCollection<ReadOnlyComponentAttribute>(attributes);
        }

        #endregion Constructor
    }
}
