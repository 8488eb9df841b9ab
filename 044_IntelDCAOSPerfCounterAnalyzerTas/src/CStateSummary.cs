/*
 * Summarizes one CPU's processor-time samples for a day or hour. It reads each non-null double
 * sample value into the base class's histogram, using ten-point bins from 0 to 100 unless other
 * bins are given. It adds the CPU id and the mean to the base report columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Intel.SUR.Common;
using Intel.SUR.DBAccessLayer;
using AnalyzerTask;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class CStateSummary : DailyOrHourlySummary<double?, Double>, ISummaryReport
    {
        public string CPUID { get; protected set; }
        /// <summary>
        /// Eleven edges from 0 to 100 in steps of 10, used whenever the constructor gets null or
        /// empty bins.
        /// </summary>
        Double[] defaultBins = new Double[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100};

        public CStateSummary(string cpuId, IEnumerable<Data<double?>> data, SummaryDuration summaryDuration, Double[] bins = null) : base(data, summaryDuration, bins)
        {
            this.CPUID = cpuId;

            // Runs after the base constructor has stored bins, so an empty or missing array is
            // replaced before Summarize checks Bins.
            if (this.Bins == null || this.Bins.Count() == 0)
            {
                this.Bins = defaultBins;
            }
        }

        protected override double Average()
        {
            if (this.Values == null)
            {
                throw new InvalidOperationException("Values not available");
            }

            // Averages the raw data rather than Values. Any sample whose Value is null makes
            // .Value throw InvalidOperationException.
            return this.data.Average(d => d.Value.Value);
        }

        protected override IEnumerable<double> GetValuesForAnalysis()
        {
            return this.data.Select(d => d.Value.Value);
        }

        /// <summary>
        /// Sum is not supported for C state data, so any caller of Sum here gets
        /// NotSupportedException.
        /// </summary>
        protected override double Sum()
        {
            throw new NotSupportedException();
        }

        public override string ReportHeaders()
        {
            // The header names must stay in the same order as the fields joined in Report below.
            return string.Join(CommonHelper.Delimiter, base.ReportHeaders(), "cpu_id", "average", SummaryHistogram.ReportHeaders());
        }

        public override string Report()
        {
            return string.Join(CommonHelper.Delimiter, base.Report(), CPUID, Average(), SummaryHistogram.Report());
        }

    }
}
