/*
 * Finds the OEM support record for a machine by matching its system or motherboard manufacturer
 * text against patterns from an IOemSupportSource. The source is either built here from read-only
 * settings or passed in directly. GetManufacturer tries the system string first and uses the
 * motherboard string only as a fallback. Each attempt fetches the list again, indexes every
 * pattern and picks the longest one found anywhere in the text, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelleZo.Interfaces;
using BelleZo.Models;
using DSASharedCore;
using DSASharedCore.Helpers;
using DSASharedCore.Interfaces;
using Newtonsoft.Json;

namespace BelleZo.Controllers.Network
{
    /// <summary>
    ///     This class contains the oem support info
    /// </summary>
    public class OemSupportController
    {
        private readonly IOemSupportSource _oemSupportSource;

        /// <summary>
        /// Wraps the settings in an OemSupportSourceController, which reads a local file or falls
        /// back to the network.
        /// </summary>
        public OemSupportController(ISettingsRead readOnlySettings)
        {
            _oemSupportSource = new OemSupportSourceController
            {
                ReadOnlySettings = readOnlySettings
            };
        }

        public OemSupportController(IOemSupportSource supportSource)
        {
            _oemSupportSource = supportSource;
        }

        /// <summary>
        /// Gets the manufacturer based on the motherboard/system manufacturer strings.
        /// </summary>
        /// <returns></returns>
        public OemSupport GetManufacturer(string systemManufacturer, string motherboardManufacturer)
        {
            // The motherboard string is used only when the system string is blank or matches
            // nothing, so one call can fetch the list twice.
            return GetManufacturerFromDescription(systemManufacturer) ??
                   GetManufacturerFromDescription(motherboardManufacturer);
        }

        private OemSupport GetManufacturerFromDescription(string description)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                return null;
            }

            // Fetched on every call with no caching.
            var manufacturerList = _oemSupportSource.GetManufacturerList();
            var dictionary = new Dictionary<string, OemSupport>();
            foreach (var manufacturer in manufacturerList)
            foreach (var match in manufacturer.ManufacturerMatchPatterns)
            {
                // Add throws ArgumentException if the same pattern appears twice, within one
                // manufacturer or across several.
                dictionary.Add(match, manufacturer);
            }

            // Sort by key length
            foreach (var match in dictionary.OrderBy(element => element.Key.Length).Reverse())
            {
                // If it's matched, return the manufacturer object
                if (description.IndexOf(match.Key, StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    // Longer patterns are tried first, so an 8-character pattern found in the text
                    // wins over a 4-character one that is also found; among equal lengths, the
                    // pattern added last is tried first.
                    return match.Value;
                }
            }

            // Also reached when the source returns an empty list.
            return null;
        }
    }
}
