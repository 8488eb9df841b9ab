using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Which events (by name, e.g. DC_DISPLAY_ON) an analyzer task reports with their foreground applications:
    /// events from MinEventDurationThresholdMs on, applications in the foreground from MinFgndDurationThresholdMs on,
    /// leaving out the applications whose names start with one of FilterProcesses.
    /// </summary>
    [DataContract]
    public class EventFgndConfig
    {
        [DataMember]
        public string EventName { get; set; }

        [DataMember]
        public int MinEventDurationThresholdMs { get; set; }

        [DataMember]
        public int MinFgndDurationThresholdMs { get; set; }

        [DataMember]
        public string[] FilterProcesses { get; set; }
    }
}
