/*
 * Extends the persisted install history entry with an installation duration and the related update
 * object.
 */
using System;

namespace BelleZo.Models
{
    internal class SessionInstallHistoryEntry : PersistentInstallHistoryEntry
    {
        public SessionInstallHistoryEntry() : base() { }
        
        public Int64 InstallationDuration { get; set; }
        
        public UpdateInstall Update { get; set; }
    }
}
