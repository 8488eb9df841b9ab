/*
 * A detected software entry: its record id and version string.
 */
namespace BelleZo.Models
{
    public class DetectedSoftware
    {
        public int RecordId { get; set; }
        public string Version { get; set; }
    }
}
