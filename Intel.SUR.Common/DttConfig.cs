using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the DTT ETL analyzer task.
    /// </summary>
    [DataContract]
    public class DttConfig
    {
        /// <summary>
        /// Size in bytes from which an ETL file is taken to have lost events.
        /// </summary>
        [DataMember]
        public int MaxETLFileSize { get; set; }

        /// <summary>
        /// The most events read per event id: entries with the keys "EventId" and "MaxEventCount".
        /// </summary>
        [DataMember]
        public List<Dictionary<string, int>> DTTEventsCap { get; set; }
    }
}
