/*
 * Defines a user-facing message for data contract serialization: identity, category and type
 * enums, title and description, what it applies to, an optional button, and hidden state.
 */
#pragma warning disable 1591
using Intel.DSA.CommonCore.Rules.Enums;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.Serialization;
using System.Web;

namespace Intel.DSA.CommonCore.Rules.Models
{
    /// <summary>
    /// Message object that will be stored in <see cref="ScanResults.Messages"/>.
    /// </summary>
    [DataContract]
    public class Message
    {
        [DataMember]
        public MessageIds Id { get; set; }

        [DataMember]
        public MessageCategories Category { get; set; }

        [DataMember]
        public MessageTypes Type { get; set; }

        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Excluded from serialization and recomputed on each read; HtmlEncode returns null when
        /// Title is null.
        /// </summary>
        [IgnoreDataMember]
        public string EncodedTitle => HttpUtility.HtmlEncode(Title);

        [DataMember]
        public MessageMappingTypes AppliesToType { get; set; }

        [DataMember]
        public List<string> AppliesToIds { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Follows the same rule as EncodedTitle, applied to Description.
        /// </summary>
        [IgnoreDataMember]
        public string EncodedDescription => HttpUtility.HtmlEncode(Description);

        [DataMember]
        public string ButtonText { get; set; }

        [DataMember]
        public string ButtonLink { get; set; }

        [DataMember]
        public bool IsHidden { get; set; }

        [DataMember]
        public string HiddenDuration { get; set; }

        [DataMember]
        public string HiddenUntil { get; set; }

        [DataMember]
        public bool CanBeHidden { get; set; }

        /// <summary>
        /// Base instantiation of new Message instance.
        /// </summary>
        public Message()
        {
            // These defaults hold only for instances built in code, because DataContractSerializer
            // creates objects without running constructors; a deserialized message that lacks
            // these members has a null AppliesToIds and a false CanBeHidden.
            this.AppliesToIds = new List<string>();
            this.CanBeHidden = true;
        }
    }
}
#pragma warning restore 1591
