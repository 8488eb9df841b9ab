using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace BelleZo.Models
{
    /// <summary>
    /// This class contains all the download progress for each update. This data is sent to the UI.
    /// </summary>
    public class AllDownloadsStatus
    {
        /// <summary>
        /// Gets or sets the list of downloads and their individual download progress.
        /// </summary>
        public List<DownloadStatus> Downloads { get; set; }

        /// <summary>
        /// Returns the serialized/raw JSON of this class.
        /// </summary>
        /// <returns>The serialized/raw JSON of this class.</returns>
        public override string ToString()
        {
            // Uses default serializer options, so property names are written with their declared
            // casing.
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Converts the serialized/raw JSON string into an instance of this class.
        /// </summary>
        /// <param name="json">The serialized/raw JSON.</param>
        /// <returns>An instance of this class with all properties filled.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "I need an instance of this parent class, not the Systems or base class. " +
            "Unit testing has been looked at for the parent class, I don't know how can test for all the exceptions that are thrown here.")]
        public static AllDownloadsStatus FromJson(string json)
        {
            AllDownloadsStatus allDownloads = null;

            // Null, empty or whitespace input returns null without calling the deserializer.
            // Malformed JSON still throws JsonException, and the literal null also yields null.
            if (!string.IsNullOrWhiteSpace(json))
            {
                // Case-insensitive matching lets camelCase names bind as well as the casing
                // ToString writes.
                var options = new JsonSerializerOptions
                {
                     PropertyNameCaseInsensitive = true
                };
                allDownloads = JsonSerializer.Deserialize<AllDownloadsStatus>(json, options);
            }

            return allDownloads;
        }
    }
}
