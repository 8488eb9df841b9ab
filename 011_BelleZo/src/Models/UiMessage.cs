using System.Collections.Generic; //List
using Intel.DSA.CommonCore.Rules.Enums;

namespace BelleZo.Models
{
    /// <summary>
    /// Message to be displayed on the UI.
    /// </summary>
    public class UiMessage
    {
        /// <summary>
        /// Gets or sets the message ID.
        /// </summary>
        public MessageIds Id { get; set; }

        /// <summary>
        /// Gets or sets the message category.
        /// </summary>
        public MessageCategories Category { get; set; }

        /// <summary>
        /// Gets or sets the message type.
        /// </summary>
        public MessageTypes Type { get; set; }

        /// <summary>
        /// Gets or sets the message title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the type the message is applicable to.
        /// </summary>
        public MessageMappingTypes AppliesToType { get; set; }

        /// <summary>
        /// Gets or sets the list of IDs the message is applicable to.
        /// </summary>
        public List<string> AppliesToIds { get; set; }

        /// <summary>
        /// Gets or sets the message description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the button text of the message.
        /// </summary>
        public string ButtonText { get; set; }

        /// <summary>
        /// Gets or sets the button link of the message.
        /// </summary>
        public string ButtonLink { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the message is hidden.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Gets or sets the message hidden duration.
        /// </summary>
        public string HiddenDuration { get; set; }

        /// <summary>
        /// Gets or sets the message hidden until date.
        /// </summary>
        public string HiddenUntil { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the message can be hidden.
        /// </summary>
        public bool CanBeHidden { get; set; }
    }
}
