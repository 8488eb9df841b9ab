using System;
using System.Collections.Generic;
using Intel.SUR.Common;
using Intel.SUR.DBAccessLayer;
using AnalyzerTask;
using System.Linq;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class PStateSummary : DailyOrHourlySummary<double?, double>, ISummaryReport
    {
        public string CPUID { get; protected set; }
        public string SocketID { get; protected set; }
        public PStateSummary(string socketId, string cpuId, IEnumerable<Data<double?>> data, SummaryDuration summaryDuration)
            : base(data, summaryDuration, null)
        {
            SocketID = socketId;
            CPUID = cpuId;

            if (data != null && data.Count() != 0)
            {
                // Bins hold each distinct observed value once, e.g. values 1200, 1200, 2400 give
                // Bins {1200, 2400}. Any point without a value throws here.
                Bins = (from d in data select d.Value.Value).Distinct().ToArray();
            }

        }

        protected override double Average()
        {
            if (Values == null)
                throw new InvalidOperationException("Values not available");
            // The guard checks Values, but the average is taken over data, so every point needs a
            // value.
            return data.Average(d => d.Value.Value);
        }

        protected override IEnumerable<double> GetValuesForAnalysis()
        {
            return (from d in data select d.Value.Value);
        }

        protected override double Sum()
        {
            // This summary has no sum; any base path that calls Sum fails.
            throw new NotSupportedException();
        }

        public override string ReportHeaders()
        {
            // The column order must match the row layout built in Report: base columns, socket,
            // CPU, key, value.
            return String.Join(CommonHelper.Delimiter, base.ReportHeaders(), "socket_id", "cpu_id", "frequency", "frequency_count");
        }

        public override string Report()
        {
            List<string> reports = new List<string>();
            // Emits one row per histogram key in ascending order, repeating the base columns,
            // socket and CPU on every row.
            foreach (var f in FrequencyHistogram.Results.OrderBy(k => k.Key))
            {
                reports.Add(string.Join(CommonHelper.Delimiter, base.Report(), SocketID, CPUID, f.Key, f.Value));
            }
            return String.Join(Environment.NewLine, reports);
        }

        public override void Summarize()
        {
            // Returns before SummarizeHeader and before FrequencyHistogram is assigned, so an
            // empty summary has neither.
            if (data == null || data.Count() == 0)
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Warning, "PStateSummary.Summarize: No data.");
                return;
            }
            SummarizeHeader();
            FrequencyHistogram = new Frequency<double>(Values);
        }

    }


    public class PStateReport : Report<PStateSummary>
    {
        public PStateReport(IEnumerable<PStateSummary> summaries) : base(PStateAnalyzerTask.GetFilePrefix(), summaries)
        {
        }
    }



    /// <summary>
    /// PState analyzer class
    /// </summary>
    public class PStateAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "PStateAnalyzerTask";

        public PStateAnalyzerTask(List<string> dependencies,
                                   string paramString = null)
            : base(ID, dependencies, paramString)
        {
            
        }

        static SummaryDuration GetSummaryDuration()
        {
            // Fixed to Daily, so GetFilePrefix returns "V8PState" and PStateSummaries groups by
            // day.
            return SummaryDuration.Daily;
        }

        public static string GetFilePrefix()
        {
            SummaryDuration duration = GetSummaryDuration();
            switch (duration)
            {
                case SummaryDuration.Daily:
                    return "V8PState";
                case SummaryDuration.Hourly:
                    return "V8_1_PSTATE_HRLY";
                default:
                    throw new NotSupportedException("unknown duration specified: " + duration.ToString());
            }
        }


        public string[] GetProcessorFrequencyCounterNames(DCADataContext db)
        {
            // A counter must contain both substrings; Distinct drops repeated names.
            var counterNames = (from x in DCADBHelper.GetInputNameIDsByInputLibraryName(db, "OSIL")
                               .Distinct()
                                where x.Contains("PROCESSOR FREQUENCY") && x.Contains("OS:PROCESSOR")
                                select x).ToArray();
            return counterNames;
        }


        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            using (var db = DCADBHelper.GetDCADataContext(false))
            {
                var counterNames = GetProcessorFrequencyCounterNames(db);
                // Logs an error and returns before any data query when no counter matches.
                if (counterNames == null || counterNames.Count() == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ERROR_SUR_TOOLS_NO_OSPERFCTR_COLLECTED, "No P state counter found", "");
                    return;
                }
                PStateSummaries pStateSummaries = new PStateSummaries(GetSummaryDuration());
                var result = pStateSummaries.ExecuteDBQuery(db, counterNames);
                // Only a non-null result with DoubleData reaches Transform and Analyze.
                if (result != null && result.DoubleData != null)
                {
                    var data = pStateSummaries.Transform(result.DoubleData);
                    pStateSummaries.Analyze(data);
                }
                else
                {
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ERROR_SUR_TOOLS_NO_OSPERFCTR_COLLECTED, "No P state data to analyze", "");
                    return;
                }
            }
        }
    }
}
