using System.Collections.Generic;
using Intel.DSA.CommonCore.Rules.Enums;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// A message in the User Interface. Built from a Message from the Rules Engine, but with some extra booleans for UX.
    /// </summary>
    public class UiMessage
    {
        /// <summary>
        /// ResponseAdapter sets every field from a rules-engine Message. A message goes to Messages
        /// when it cannot be hidden or is not hidden, and to HiddenMessages only when it can be
        /// hidden and is hidden, so each lands in exactly one list. Title and Description come from
        /// the message's encoded text.
        /// </summary>
        public MessageIds Id { get; set; }

        /// <summary>
        /// Message category, such as if it is a success or a warning.
        /// </summary>
        public MessageCategories Category { get; set; }

        /// <summary>
        /// Message type, such as telling the user to update the BIOS or that they need to turn on System Restore.
        /// </summary>
        public MessageTypes Type { get; set; }

        /// <summary>
        /// The title of the message.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Whether the message applies to an application (featured software, intel software), a driver or both.
        /// </summary>
        public MessageMappingTypes AppliesToType { get; set; }

        /// <summary>
        /// A list of driver IDs or featured software names that this message applies to.
        /// </summary>
        public List<string> AppliesToIds { get; set; }

        /// <summary>
        /// Description of the message.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The text to display in the action button.
        /// </summary>
        public string ButtonText { get; set; }

        /// <summary>
        /// The link to navigate to in the action button.
        /// </summary>
        public string ButtonLink { get; set; }

        /// <summary>
        /// Whether this message is currently hidden by the customer.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// The length of time that this message will be hidden.
        /// </summary>
        public string HiddenDuration { get; set; }

        /// <summary>
        /// The timestamp until which this message will be hidden.
        /// </summary>
        public string HiddenUntil { get; set; }

        /// <summary>
        /// True if this message can be hidden. False if it is a critical or pinned message and cannot be hidden.
        /// </summary>
        public bool CanBeHidden { get; set; }
    }
}
