using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// The SUR policy: which analyzer tasks run, how many at once, and the tasks' settings.
    /// </summary>
    [DataContract]
    public class PolicyContent
    {
        [DataMember]
        public ATLConfigs ATLConfiguration { get; set; }

        /// <summary>
        /// single, quarter, half, all or no_throttle (see AnalyzerTaskScheduler.GetMaxATLWorkerThreadCount).
        /// </summary>
        [DataMember]
        public string ATLDegreeOfParallelism { get; set; }

        [DataMember]
        public int ATLExecutionDelayOffsetInMs { get; set; }

        [DataMember]
        public int ATLExecutionDelayJitterInMs { get; set; }

        /// <summary>
        /// Parameters of ConcatenateFiles, e.g. "inoutfiles=sampler;".
        /// </summary>
        [DataMember]
        public string concatetaskparams { get; set; }

        [DataMember]
        public CapiConfig CapiConfig { get; set; }

        [DataMember]
        public DttConfig DttConfig { get; set; }

        [DataMember]
        public SleepStudyConfig SleepStudyConfig { get; set; }

        [DataMember]
        public textFileExtractorConfig TextExtractConfig { get; set; }

        [DataMember]
        public System.Collections.Generic.List<Intel.SUR.Common.EventLogCollection.EventInfo> EventLogCollection { get; set; }

        [DataMember]
        public HWMetaDataConfig HWMetaConfig { get; set; }

        [DataMember]
        public FgndBackgndDataConfig FgndBackgndConfig { get; set; }

        [DataMember]
        public FpsDataConfig FpsConfig { get; set; }

        [DataMember]
        public HWPowerStatsDataConfig HWPowerStatsConfig { get; set; }

        [DataMember]
        public SystemUsagebyFgndAppDataConfig SystemUsagebyFgndAppConfig { get; set; }
    }
}
