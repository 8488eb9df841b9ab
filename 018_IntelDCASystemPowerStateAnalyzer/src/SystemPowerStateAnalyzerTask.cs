/*
 * Runs the power-state analysis as an analyzer task: it opens a data context, queries the four OS
 * power-state descriptions, converts the rows to events and writes the S-state and idle reports,
 * or logs a warning when the query returns nothing.
 */
using System.Collections.Generic;
using AnalyzerTask;
using Intel.SUR.DBAccessLayer;
using Intel.SUR.Common;

namespace Intel.DCA.SystemPowerStateAnalyzerTask
{
    public class SystemPowerStateAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "SystemPowerStateAnalyzerTask";
        public SystemPowerStateAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {

        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            using (DCADataContext dc = DCADBHelper.GetDCADataContext(false))
            {
                var analyzer = new SystemPowerStat() { OutputFolder = options.CollectorDataLocation, DCAGuid = options.SystemGuid, Logger = options.Logger};
                var data = analyzer.ExecuteDBQuery(dc, SystemPowerStat.SystemPowerStatInputs);

                if (data != null && data.UnsignedLongData != null)
                {
                    var events = analyzer.Transform(data);
                    // Runs inside the using block, so every deferred enumeration of the events
                    // finishes before the context is disposed.
                    analyzer.Analyze(events);
                }
                else
                    LogAtlMessage(SvcLogger.LogLevel.Warn, SvcLogger.AtlErrorCodes.EXTERNAL_INTEL_DLL, "No SystemPowerState data to analyze.", string.Empty);
            }
        }
    }
}
