using System.Runtime.Serialization;

namespace BelleZo.WcfModels
{
    /// <summary>
    /// The result of the last scan, for the tray's notifications.
    /// </summary>
    [DataContract]
    public class AutoDetectDetails
    {
        [DataMember]
        public int AvailableUpdates { get; set; }
    }
}
