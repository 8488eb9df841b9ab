/*
 * Turns a deserialized support contact record into a model with parsed URIs and its own list of
 * name patterns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelleZo.Models
{
    public class OemSupportContactInfo
    {
        public string Name { get; set; }

        public Uri SupportUri { get; set; }

        public Uri SoftwareUri { get; set; }

        public List<string> NameMatchPatterns { get; set; }

        public OemSupportContactInfo() { }

        /// <summary>
        /// A blank or whitespace link leaves its Uri null; a non-blank link that is not an absolute
        /// URI makes the Uri constructor throw UriFormatException.
        /// </summary>
        public OemSupportContactInfo(OemSupportContactInfoJson json)
        {
            Name = json.Name;
            if (!string.IsNullOrWhiteSpace(json.SupportLink))
            {
                SupportUri = new Uri(json.SupportLink);
            }
            if (!string.IsNullOrWhiteSpace(json.SoftwareLink))
            {
                SoftwareUri = new Uri(json.SoftwareLink);
            }

            // Patterns must not be null, or reading Count throws; the list is sized to it and each
            // string is copied with string.Copy into a new instance, so the model shares neither
            // the list nor its strings with the source object.
            NameMatchPatterns = new List<string>(json.Patterns.Count);
            foreach (string s in json.Patterns)
            {
                NameMatchPatterns.Add(string.Copy(s));
            }
        }
    }

    /// <summary>
    /// Shape of the source data, with links kept as raw strings until the constructor above parses
    /// them.
    /// </summary>
    public class OemSupportContactInfoJson
    {
        public string Name { get; set; }

        public string SupportLink { get; set; }

        public string SoftwareLink { get; set; }

        public List<string> Patterns { get; set; }
    }
}
