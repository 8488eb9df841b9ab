using System.Text.Json;

namespace DSABridge.Managed.Models
{
    public class PingResponse
    {
        #region static

        /// <summary>
        /// Convert JSON into a <see cref="PingResponse"/>.
        /// </summary>
        /// <param name="json">The JSON.</param>
        /// <returns>A <see cref="PingResponse"/>.</returns>
        public static PingResponse FromJson(string json)
        {
            // Null, empty or whitespace JSON yields null instead of throwing. Malformed JSON still
            // throws from the deserializer, and the port probe catches that.
            PingResponse obj = null;
            if (!string.IsNullOrWhiteSpace(json))
            {
                obj = JsonSerializer.Deserialize<PingResponse>(json, Config.JsonSerializerOptions);
            }

            return obj;
        }

        #endregion

        public int id { get; set; }
    }
}
