using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the CAPI ETL analyzer task.
    /// </summary>
    [DataContract]
    public class CapiConfig
    {
        /// <summary>
        /// Minutes over which the API calls are counted (one row per API and period).
        /// </summary>
        [DataMember]
        public int ApiAggrDurationMins { get; set; }
    }
}
