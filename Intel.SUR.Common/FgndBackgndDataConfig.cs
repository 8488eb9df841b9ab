using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the foreground/background applications analyzer task (FgndBackgndConfig): the events it
    /// reports, and the events whose foreground applications it records as PnP sub-events.
    /// </summary>
    [DataContract]
    public class FgndBackgndDataConfig
    {
        [DataMember]
        public EventFgndConfig[] EventsFgndConfig { get; set; }

        [DataMember]
        public EventFgndConfig[] PnPEventsFgndConfig { get; set; }
    }
}
