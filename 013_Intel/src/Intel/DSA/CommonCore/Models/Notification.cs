using Intel.DSA.CommonCore.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    ///     A Notification request which is triggered by messageID
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// The LaunchMessageRule Identifier
        /// </summary>
        public MessageIds TriggeredByMessageId { get; set; }

        /// <summary>
        /// Was this triggered by an event
        /// </summary>
        public bool TriggeredByEvent { get; set; }

        /// <summary>
        /// Override the checks for a trigger message, and show this
        /// </summary>
        public bool ForceShow { get; set; }

        /// <summary>
        /// The Title to Display
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The Body to Display
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// The Primary Button Text
        /// </summary>
        public string PrimaryButtonText { get; set; }

        /// <summary>
        /// The Primary Button Link
        /// </summary>
        public string PrimaryButtonLink { get; set; }

        /// <summary>
        /// The Secondary Button Text
        /// </summary>
        public string SecondaryButtonText { get; set; }

        /// <summary>
        /// The Secondary Button Link
        /// </summary>
        public string SecondaryButtonLink { get; set; }
    }
}
