using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// One request to the ESRV collector: its command line, the collector ports it goes to and the
    /// exit code of the last command.
    /// </summary>
    internal class CollectorStatusObject
    {
        internal EsrvRegistryReader reader;
        internal List<string> ports = new List<string>();
        internal string cmdArgs = string.Empty;
        internal int exitCode = 0;

        internal CollectorStatusObject(EsrvRegistryReader reader)
        {
            this.reader = reader;
        }
    }
}
