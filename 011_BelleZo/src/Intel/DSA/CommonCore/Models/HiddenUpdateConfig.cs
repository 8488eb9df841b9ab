/*
 * Data holder with an id, a duration string and a HiddenUntil number; no logic.
 */
namespace Intel.DSA.CommonCore.Models
{
    public class HiddenUpdateConfig
    {
        public string Id { get; set; }

        public string HiddenDuration { get; set; }
        public long HiddenUntil { get; set; }
    }
}
