using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Settings of the DCA analyzer build and the message log that every part of the analyzer writes to.
    /// </summary>
    internal static class globalData
    {
        /// <summary>
        /// DCA version of this analyzer: 6.x (SUR serial number, process data v6/v7, no Rss/Channel Wi-Fi sections).
        /// </summary>
        internal static double Version = 6.1;
        internal static double VC_version = 6.1;
        internal static string BuildDate = "01/01/2020 00:00:00";

        /// <summary>
        /// Registry key of the ESRV collector service.
        /// </summary>
        internal static string EsrvRegistryPath = @"SYSTEM\CurrentControlSet\Services\";
        internal static string EsrvRegistryKey = "ESRV_SVC_QUEENCREEK";

        internal static bool bOptinCheck = true;
        internal static bool bAnalyzerTaskSupport = true;
        internal static bool bScanSamplesForSummary = false;
        internal static bool bGenerateDPTFAndHOTPROCESS = false;
        internal static bool bCareProduct = false;
        internal static bool bWillCallSummary = false;

        /// <summary>
        /// Number of cores seen in the sample files read so far.
        /// </summary>
        internal static int ncores = 0;

        internal static List<string> messages = new List<string>();

        /// <summary>
        /// Adds a message to the analyzer's log.
        /// </summary>
        internal static void addmsg(string msg)
        {
            lock (messages)
            {
                messages.Add(msg);
            }
        }
    }
}
