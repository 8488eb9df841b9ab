using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the text extractor analyzer task: the files it extracts from.
    /// </summary>
    [DataContract]
    public class textFileExtractorConfig
    {
        [DataMember]
        public List<singleFileExtractorConfig> fileExtractList { get; set; }
    }
}
