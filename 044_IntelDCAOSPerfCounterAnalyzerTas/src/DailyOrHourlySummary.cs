/*
 * Generic base for one period's summary of a sample group. The constructor stores the samples and
 * pulls out the values to analyze through the subclass. Summarize then fills the open and close
 * times, period date and count, and builds a histogram over Bins. Report and ReportHeaders give
 * matching delimited columns that subclasses extend.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Intel.SUR.Common;
using Intel.SUR.DBAccessLayer;
using AnalyzerTask;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public abstract class DailyOrHourlySummary<TData, TValue>  where TValue : IComparable<TValue>
    {

        public static SvcLogger Logger;

        /// <summary>
        /// Set in the constructor before GetValuesForAnalysis is called, because subclass
        /// implementations read it.
        /// </summary>
        protected IEnumerable<Data<TData>> data=null;

        // results
        public DateTime OpenTimeUTC { get; protected set; }
        public DateTime OpenTimeLocal { get; protected set; }
        public DateTime CloseTimeUTC { get; protected set; }
        public DateTime CloseTimeLocal { get; protected set; }
        public DateTime Date { get; protected set; }
        public int SampleCount { get; protected set; }
        public Histogram<TValue> SummaryHistogram { get; protected set; }
        public Frequency<TValue> FrequencyHistogram { get; protected set; }
        public IEnumerable<TValue> Values {get;protected set;}
        public TValue[] Bins { get; protected set; }
        public SummaryDuration SummaryDuration { get; protected set; }

        /// <summary>
        /// Calls the virtual GetValuesForAnalysis from the constructor, before any derived
        /// constructor body has run. Only this.data and field initializers are ready at that point.
        /// </summary>
        public DailyOrHourlySummary(IEnumerable<Data<TData>> data, SummaryDuration summaryDuration, TValue[] bins)
        {
            this.data = data;
            if (data == null)
            {
                this.Values = null;
            }
            else
            {
                this.Values = GetValuesForAnalysis();
            }

            SummaryDuration = summaryDuration;
            this.Bins = bins;

        }

        /// <summary>
        /// Takes the period date from the local open time. For example, an open time of 14:37 gives
        /// 14:00 on that day for Hourly, and midnight for Daily.
        /// </summary>
        protected virtual DateTime SetDate(SummaryDuration duration)
        {
            DateTime openLocalTime = OpenTimeLocal;
            switch (duration)
            {
                case SummaryDuration.Daily:
                    return openLocalTime.Date;
                case SummaryDuration.Hourly:
                    return new DateTime(openLocalTime.Year, openLocalTime.Month, openLocalTime.Day, openLocalTime.Hour, 0, 0);
                default:
                    throw new NotSupportedException("Not supported Duration: " + duration.ToString());
            }
        }

        /// <summary>
        /// Open and close times come from the first and last elements, so they are the period
        /// bounds only if the samples arrive sorted by MeasurementTime. ToUniversalTime treats a
        /// DateTime of Unspecified kind as local time.
        /// </summary>
        public virtual void SummarizeHeader()
        {
            OpenTimeLocal = data.First().MeasurementTime;
            CloseTimeLocal = data.Last().MeasurementTime;
            OpenTimeUTC = OpenTimeLocal.ToUniversalTime();
            CloseTimeUTC = CloseTimeLocal.ToUniversalTime();
            Date = SetDate(SummaryDuration);
            SampleCount = data.Count();
        }

        /// <summary>
        /// On missing data or missing bins it logs an error and returns early, leaving the header
        /// fields at their defaults and SummaryHistogram null.
        /// </summary>
        public virtual void Summarize()
        {
            if (data == null || data.Count() == 0)
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Error, "DailyOrHourlySummary.Summarize: No data.");
                return;
            }

            if (Bins == null || Bins.Count() == 0)
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Error, "DailyOrHourlySummary.Summarize: No bins");
                return;
            }

            SummarizeHeader();

            // The histogram is built from Values, which the subclass derived from the same data
            // when the object was created.
            SummaryHistogram = new Histogram<TValue>(Values, Bins);

        }

        /// <summary>
        /// Base column names, in the same order as the values Report joins.
        /// </summary>
        string[] reportHeaders = new string[] {
                    "guid",
                    "interval_start_utc",
                    "interval_end_utc",
                    "interval_local_start",
                    "interval_local_end",
                    "dt",
                    "sample_count"
        };
        public virtual string ReportHeaders()
        {
            return string.Join(CommonHelper.Delimiter, reportHeaders);
        }

        /// <summary>
        /// Joins the machine guid, the four interval times, the period date and the sample count.
        /// Subclasses append their own fields after these.
        /// </summary>
        public virtual string Report()
        {
            return string.Join(CommonHelper.Delimiter, 
                DCADBHelper.DCAGuid,
                CommonHelper.ToDCAReportString(this.OpenTimeUTC),
                CommonHelper.ToDCAReportString(this.CloseTimeUTC),
                CommonHelper.ToDCAReportString(this.OpenTimeLocal),
                CommonHelper.ToDCAReportString(this.CloseTimeLocal),
                CommonHelper.ToDCAReportString(this.Date),
                this.SampleCount
                );

        }

        /// <summary>
        /// Called from the constructor; it must work with only data set.
        /// </summary>
        protected abstract IEnumerable<TValue> GetValuesForAnalysis();

        /// <summary>
        /// Min and Max work over Values and throw if it is null.
        /// </summary>
        protected virtual TValue Min()
        {
            return this.Values.Min();
        }

        protected virtual TValue Max()
        {
            return this.Values.Max();
        }

        protected abstract TValue Average();
        protected abstract TValue Sum();
    }
}
