/*
 * Carries one message for display, mirroring the data members of Message without its HTML-encoded
 * views. Unlike Message it has no constructor defaults, so AppliesToIds starts null and
 * CanBeHidden starts false unless they are set.
 */
#pragma warning disable 1591
using Intel.DSA.CommonCore.Rules.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelleZo.Models
{
    public class UiMessage
    {
        public MessageIds Id { get; set; }

        public MessageCategories Category { get; set; }

        public MessageTypes Type { get; set; }

        public string Title { get; set; }

        public MessageMappingTypes AppliesToType { get; set; }

        public List<string> AppliesToIds { get; set; }

        public string Description { get; set; }

        public string ButtonText { get; set; }

        public string ButtonLink { get; set; }

        public bool IsHidden { get; set; }

        public string HiddenDuration { get; set; }

        public string HiddenUntil { get; set; }

        public bool CanBeHidden { get; set; }
    }
}
