namespace Intel.SUR.Common
{
    /// <summary>
    /// Where and how <see cref="DBQueryEngine"/> writes query results as a V8 report.
    /// </summary>
    public class LogQueryResultsConfig
    {
        /// <summary>
        /// Row header written before the columns of every row (see <see cref="DBQueryEngine.GetV8RowHeader"/>).
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Report name; the file is named from it by <see cref="CommonHelper.GenerateDCAStandardFilename"/>.
        /// </summary>
        public string FilenamePrefix { get; set; }

        public string DirectoryPath { get; set; }

        /// <summary>
        /// Query whose result <see cref="DBQueryEngine.LogQueryResults"/> writes.
        /// </summary>
        public string Query { get; set; }
    }
}
