using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the sleep study analyzer task.
    /// </summary>
    [DataContract]
    public class SleepStudyConfig
    {
        /// <summary>
        /// The mask: XPaths of the report's elements that the filtered report keeps (see <see cref="PrivacyFilter.FilterXmlDoc"/>).
        /// </summary>
        [DataMember]
        public List<string> SleepStudyXml { get; set; }

        [DataMember]
        public List<string> ValidReportVersions { get; set; }

        [DataMember]
        public bool IsIntelProcessorOnly { get; set; }

        /// <summary>
        /// XPaths of the elements and attributes removed from the report before it is masked.
        /// </summary>
        [DataMember]
        public List<string> ContentsToRemove { get; set; }
    }
}
