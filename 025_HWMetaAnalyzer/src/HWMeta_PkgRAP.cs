/*
 * Builds a daily histogram of package power, HW::PACKAGE:RAP:WATTS: by default, with 21 bin edges
 * scaled to the stored base TDP, and writes it to an output file. The base TDP metric is read
 * first; when it is missing or not positive, no histogram is made. Policy can replace the metric
 * name and, with positive values, the range and tolerance, but the bin edges depend only on base
 * TDP. The rows come from DBQueryEngine.RetrieveHistogram and are written with logDataTableResults
 * under the row header.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Intel.SUR.Common;


namespace HWMetaAnalyzer
{
    internal class HWMeta_PkgRAP
    {
        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, HWMetaAnalyzerTask task, string FilePrefix)
        {
            DBQueryEngine db_conn = new DBQueryEngine();
            DataTable RetData = new DataTable();

            // The default range is 0..400 watts with a 2 percent tolerance.
            MetricHistoConfig metricConfig = new MetricHistoConfig("HW::PACKAGE:RAP:WATTS:", 400, 0, 2);

            try
            {
                db_conn.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                String metric_BaseTDP = "HW_META:::BASETDP:WATTS:";
                double ROUND_METRIC_BASETDP = db_conn.GetMetricValue(metric_BaseTDP);
                // Base TDP gates everything that follows. A value of zero or below produces only a
                // critical message.
                if (ROUND_METRIC_BASETDP > 0)
                {
                    // total number of bins
                    uint num_bins = 21;
                    // histogram output prefix
                    string hist_identifier= "Daily";

                    // Uses 21 bins tagged Daily; the min, max and metric-name columns are switched
                    // off for this table.
                    Intel.SUR.Common.HistogramStats stats = new Intel.SUR.Common.HistogramStats(num_bins, hist_identifier);
                    stats.IncludeHistMin = false;
                    stats.IncludeHistMax = false;
                    stats.IncludeMetricName = false;
                    stats.HistogramMax = metricConfig.HistogramMax;
                    stats.HistogramMin = metricConfig.HistogramMin;
                    stats.TolerancePercent = metricConfig.TolerancePercent;

                    //default
                    stats.MetricName = metricConfig.MetricName;

                    // The policy applies only when its metric name is not blank. Each numeric
                    // override needs a value above zero, so a policy min of 0 leaves the default
                    // min in place.
                    if (PolicyManager.Instance != null
                       && PolicyManager.Instance.Policy != null
                       && PolicyManager.Instance.Policy.HWMetaConfig != null
                       && PolicyManager.Instance.Policy.HWMetaConfig.HWMetaPkgRAP != null)
                    {
                        MetricHistoConfig policyMetricConfig = PolicyManager.Instance.Policy.HWMetaConfig.HWMetaPkgRAP;
                        if (!String.IsNullOrWhiteSpace(policyMetricConfig.MetricName))
                        {
                            //overrides default
                            stats.MetricName = policyMetricConfig.MetricName;

                            if(policyMetricConfig.HistogramMax > 0)
                                stats.HistogramMax = policyMetricConfig.HistogramMax;

                            if(policyMetricConfig.HistogramMin > 0)
                                stats.HistogramMin = policyMetricConfig.HistogramMin;

                            if(policyMetricConfig.TolerancePercent > 0)
                                stats.TolerancePercent = policyMetricConfig.TolerancePercent;
                        }
                    }
                    else
                    {
                        options.Logger.Log(SvcLogger.LogLevel.Warning, "PkgRAP data policy config not found. HWMeta_PkgRAP will use default values.");
                    }


                    // populate 10, 5, 5 and 1 bins
                    double histMetricBinStep = 0.5 * ROUND_METRIC_BASETDP / 10;
                    // For a base TDP of 15 W, the first ten edges step by 0.75 (0 to 6.75) and the
                    // next five by 1.5 (7.5 to 13.5). The following five step by 3 (15 to 27), and
                    // the last edge is 30. Resolution is finest below half of TDP.
                    for (int i = 0; i < 10; i++)
                    {
                        stats.HistBins[i] = i * histMetricBinStep;
                    }

                    histMetricBinStep = ( 0.5 * ROUND_METRIC_BASETDP / 5 );
                    for (int i = 0; i < 5; i++)
                    {
                        stats.HistBins[i+10] = ( 0.5 * ROUND_METRIC_BASETDP ) + i * histMetricBinStep;
                    }

                    histMetricBinStep = (ROUND_METRIC_BASETDP / 5);
                    for (int i = 0; i < 5; i++)
                    {
                        stats.HistBins[i + 15] = ROUND_METRIC_BASETDP + i * histMetricBinStep;
                    }

                    stats.HistBins[20] = 2.0 * ROUND_METRIC_BASETDP;

                    // An empty or null result logs a critical message and returns before any
                    // write; finally still closes the connection.
                    DataTable tmp_table = db_conn.RetrieveHistogram(stats);
                    if (tmp_table != null && tmp_table.Rows.Count > 0)
                    {
                        RetData.Merge(tmp_table);
                    }
                    else
                    {
                        task.LogAtlMessage(
                            SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.DfxLogDataNotFound,
                            "Failed in generating PKG RAP Histogram", "HWMETRICSATL");
                        return;
                    }
                    string RowHdr = null;
                    // The row header is fetched only once a histogram exists to be written.
                    db_conn.GetV8RowHeader(options.SystemGuid, out RowHdr);

                    LogQueryResultsConfig logconfig = new LogQueryResultsConfig();
                    logconfig.Prefix = RowHdr;
                    logconfig.DirectoryPath = options.CollectorDataLocation;
                    logconfig.FilenamePrefix = FilePrefix;
                    db_conn.logDataTableResults(logconfig, RetData);

                }
                else
                {
                    task.LogAtlMessage(
                        SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.DfxLogDataNotFound,
                        "Missing Base TDP metric, couldn't generate PKG RAP Histogram", "HWMETRICSATL");
                }

            }
            catch (Exception ex)
            {
                // Catches failures from reading the database, building the histogram or writing
                // it, and reports them to both the task and the service logger.
                task.LogAtlMessage(SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.InternalError, 
                          "Exception while running HWMetrics_PkgRAP analyzer task: " + ex.Message, "HWMETRICSATL");
                options.Logger.Log(SvcLogger.LogLevel.Critical, "Exception while running HWMetrics_PkgRAP " + ex.ToString());
            }
            finally
            {
                if (db_conn != null)
                    db_conn.CloseDBConnection();
            }
        }
    }
}
