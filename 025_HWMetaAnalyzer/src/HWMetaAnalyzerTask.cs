using System;
using System.Collections.Generic;
using AnalyzerTask;
using Intel.SUR.Common;

namespace HWMetaAnalyzer
{
    /// <summary>
    /// Runs the four HW metric analyzers in a fixed order. Each one writes its own output under the
    /// file prefix passed to it.
    /// </summary>
    public class HWMetaAnalyzerTask : AnalyzerTaskBase
    {
        private static readonly string V8_HW_META = "V8HWMETA";
        private static readonly string V8_HW_PKG_RAP = "V8PKGRAP";
        private static readonly string V8_HW_METRIC_HISTO = "V8HWMETRICHISTO";
        private static readonly string V8_HW_METRIC_STATS = "V8HWMETRICSTATS";

        public HWMetaAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        #region IAnalyzerTask
        /// <summary>
        /// Execute HWMetaAnalyzer task , generate analytics and store in database
        /// </summary>
        /// <param name="options">provides inputs for HW Meta Analyzer task</param>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try {
                var ATask_HWMeta = new HWMeta_HWMeta();
                var ATask_PkgRAP = new HWMeta_PkgRAP();
                var ATask_HWMetricHisto = new HWMeta_HWMetricHisto();
                var ATask_HWMetricStats = new HWMeta_HWMetricStats();
                // Each Analyze opens and closes its own database connection and catches its own
                // exceptions, so a failure in one still lets the later ones run. This outer catch
                // only sees errors thrown outside those handlers.
                ATask_HWMeta.Analyze(options, this, V8_HW_META);
                ATask_PkgRAP.Analyze(options, this, V8_HW_PKG_RAP);
                ATask_HWMetricHisto.Analyze(options, this, V8_HW_METRIC_HISTO);
                ATask_HWMetricStats.Analyze(options, this, V8_HW_METRIC_STATS);
            }
            catch (Exception ex) {
                    LogAtlMessage(SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.InternalError, 
                          "Exception while running HW Metrics analyzer task: " + ex.Message, ID);
                    options.Logger.Log(SvcLogger.LogLevel.Critical, "Exception while running HWMetrics " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// V8HWMetricStats analyzer task
        /// </summary>
        /// <param name="options">AnalyzerTaskExecutionOptions</param>
        /// <param name="V8Header">V8 header that is written to the dfx logs, no v8 header is written if this is null</param>
        public void V8HWMetricStats_Task(AnalyzerTask.AnalyzerTaskExecutionOptions options, string V8Header)
        {

        }

        /// <summary>
        /// Passed to the base constructor and used as the component tag on ATL messages. The
        /// sub-analyzers repeat the same literal.
        /// </summary>
        private const string ID = "HWMETRICSATL";
        private const string V8_HW_PKG_RAP_HOURLY = "V8_1_PKGRAP_HRLY";
    }
}
