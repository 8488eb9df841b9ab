using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// One extraction of the text extractor analyzer task: which files to read and what of them to keep.
    /// </summary>
    [DataContract]
    public class singleFileExtractorConfig
    {
        [DataMember]
        public string description { get; set; }

        /// <summary>
        /// Folder of the files; may hold ${ProgramFiles} and ${SystemDrive}.
        /// </summary>
        [DataMember]
        public string searchPath { get; set; }

        [DataMember]
        public string searchPathRe { get; set; }

        /// <summary>
        /// File name or wildcard pattern of the files in searchPath.
        /// </summary>
        [DataMember]
        public string fileName { get; set; }

        [DataMember]
        public string fileNameRe { get; set; }

        /// <summary>
        /// "ASCII", else UTF-8.
        /// </summary>
        [DataMember]
        public string encoding { get; set; }

        [DataMember]
        public string onMultiFinds { get; set; }

        /// <summary>
        /// "whole_file" copies the file; "partial" (or any other value) keeps the lines that match outputFiltering.
        /// </summary>
        [DataMember]
        public string outputType { get; set; }

        /// <summary>
        /// Regular expressions; a line that matches one is kept.
        /// </summary>
        [DataMember]
        public string[] outputFiltering { get; set; }

        /// <summary>
        /// Pairs of a regular expression and its replacement, applied to the kept lines (see <see cref="PrivacyFilter.FilterText"/>).
        /// </summary>
        [DataMember]
        public string[][] outputBlacklist { get; set; }

        /// <summary>
        /// Name of the output file, or "input" for the name of each file read.
        /// </summary>
        [DataMember]
        public string fileIdentifier { get; set; }

        /// <summary>
        /// "true" deletes the file once it has been extracted.
        /// </summary>
        [DataMember]
        public string deleteAfterCopy { get; set; }
    }
}
