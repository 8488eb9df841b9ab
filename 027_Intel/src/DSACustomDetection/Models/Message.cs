/*
 * Carries one user-facing message as a data contract: id, category and type, title and description
 * text, an optional button with text and link, the ids it applies to, and its hidden state. The
 * HTML-encoded title and description are computed on read from the plain fields and left out of
 * serialization, so only the raw text is serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;
using Intel.DSA.CommonCore.Models;

namespace DSACustomDetection.Models
{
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

        [IgnoreDataMember]
        public string EncodedTitle
        {
            get
            {
                // Encoded again on every read, so the result always matches the current Title.
                return HttpUtility.HtmlEncode(Title);
            }
        }

        [DataMember]
        public MessageMappingTypes AppliesToType { get; set; }

        [DataMember]
        public List<string> AppliesToIds { get; set; }

        [DataMember]
        public string Description { get; set; }

        [IgnoreDataMember]
        public string EncodedDescription
        {
            get
            {
                return HttpUtility.HtmlEncode(Description);
            }
        }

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

        public Message()
        {
            // Starts with an empty applies-to list, and the message may be hidden unless
            // CanBeHidden is set to false.
            AppliesToIds = new List<string>();
            CanBeHidden = true;
        }
    }
}
