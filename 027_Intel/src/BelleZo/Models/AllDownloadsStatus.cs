/*
 * Wraps a list of download progress entries and converts it to and from JSON; ToString writes it
 * with default serializer options, and FromJson reads it back matching property names
 * case-insensitively.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace BelleZo.Models
{
    public class AllDownloadsStatus
    {
        public List<DownloadStatus> Downloads { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        public static AllDownloadsStatus FromJson(string json)
        {
            AllDownloadsStatus result = null;

            // Null, empty or whitespace-only input returns null without calling the serializer.
            if (!string.IsNullOrWhiteSpace(json))
            {
                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                result = JsonSerializer.Deserialize<AllDownloadsStatus>(json, options);
            }

            return result;
        }
    }
}
