/*
 * Wraps a list of install progress entries and converts it to and from JSON; ToString writes it
 * with default serializer options, and FromJson reads it back matching property names
 * case-insensitively.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace BelleZo.Models
{
    public class AllInstallsStatus
    {
        public List<InstallStatus> Installs { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        public static AllInstallsStatus FromJson(string json)
        {
            AllInstallsStatus result = null;

            // Null, empty or whitespace-only input returns null without calling the serializer.
            if (!string.IsNullOrWhiteSpace(json))
            {
                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                result = JsonSerializer.Deserialize<AllInstallsStatus>(json, options);
            }

            return result;
        }
    }
}
