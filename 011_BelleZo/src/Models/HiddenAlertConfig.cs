using DSACustomDetection.Models;

namespace BelleZo.Models
{
    /// <summary>
    /// Model for an individual hidden alert override within "hidden-alerts-config.json"
    /// </summary>
    public class HiddenAlertConfig
    {
        /// <summary>
        /// The AlertId of the hidden alert
        /// </summary>
        public AlertIds Id { get; set; }

        /// <summary>
        /// The hidden duration of the hidden alert (Month, Week, Forever, etc.)
        /// </summary>
        public string HiddenDuration { get; set; }

        /// <summary>
        /// UTC ticks until which the override lasts
        /// TimeSpan.MaxValue ticks for Hidden Indefinitely
        /// </summary>
        public long HiddenUntil { get; set; }
    }
}
