/*
 * Plain data holder for an application's description, Guid, install date text and version.
 */
using System;

namespace BelleZo.Models
{
    public class Application
    {
        public string Description { get; set; }
        public Guid Guid { get; set; }
        public string InstallDate { get; set; }
        public string Version { get; set; }
    }
}
