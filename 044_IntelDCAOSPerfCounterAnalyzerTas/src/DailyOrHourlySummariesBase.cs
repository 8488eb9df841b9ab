/*
 * Shared base for the summary builders. It queries samples for a set of counter names and groups
 * them by counter and by calendar day or clock hour, according to Duration. Subclasses implement
 * Analyze to turn each group into summaries. Callers run ExecuteDBQuery, then Transform, then
 * Analyze.
 */
using System;
using System.Linq;

using Intel.SUR.Common;
using Intel.SUR.DBAccessLayer;
using AnalyzerTask;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public abstract class DailyOrHourlySummariesBase
    {
        public SummaryDuration Duration { get; protected set; }

        public DailyOrHourlySummariesBase(SummaryDuration summaryDuration)
        {
            this.Duration = summaryDuration;
        }

        public virtual DCADBQueryResult ExecuteDBQuery(DCADataContext db, string[] inputs)
        {
            if (db == null) throw new ArgumentNullException("db", "db is null.");
            // A null or empty input list is rejected before any query object is built.
            if (inputs == null || inputs.Count() == 0) throw new ArgumentException("inputs is null or empty.", "input");
            DCADBQuery query = new DCADBQuery(db, inputs);
            return query.ExecuteQuery();
        }

        public virtual IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> Transform(IQueryable<Data<double?>> data)
        {
            if (data == null) throw new ArgumentNullException("data", "data is null.");
            switch (Duration)
            {
                case SummaryDuration.Daily:
                    // Hour is fixed to 0, so all samples from one counter on one calendar day of
                    // MeasurementTime share a group. For example, samples at 01:10 and 23:50 on
                    // the same day fall together.
                    return data.GroupBy(k => new DateTimeGroupByParam() { Year = k.MeasurementTime.Year, Month = k.MeasurementTime.Month, Day = k.MeasurementTime.Day, Hour = 0, Input = k.Description });
                case SummaryDuration.Hourly:
                    // The clock hour is included in the key, so 14:05 and 14:55 share a group
                    // while 15:00 starts a new one.
                    return data.GroupBy(k => new DateTimeGroupByParam() { Year = k.MeasurementTime.Year, Month = k.MeasurementTime.Month, Day = k.MeasurementTime.Day, Hour = k.MeasurementTime.Hour, Input = k.Description });
                default:
                    throw new InvalidOperationException("Not supproted Summary Duration: " + Duration.ToString());
            }
        }

        /// <summary>
        /// Receives the output of Transform; each group is the samples of one counter in one
        /// period.
        /// </summary>
        public abstract void Analyze(IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> groupedSamples);
    }
}
