/*
 * Holds the fields shared by stored and displayed install history entries: id, name, version,
 * release date, size, description, link, error code link and status text.
 */
using System;
using System.Text.Json.Serialization;

namespace BelleZo.Models
{
    public class InstallHistoryEntryBase
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string ReleaseDate { get; set; }
        public long Size { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public string ErrorCodeLink { get; set; }
        public string Status { get; set; }
    }
}
