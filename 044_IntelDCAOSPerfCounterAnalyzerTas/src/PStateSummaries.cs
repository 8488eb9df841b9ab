/*
 * Builds one PStateSummary per group of grouped samples. It takes a socket id and a CPU id from
 * each group's counter name and summarizes each group. It stores the list in Results and writes it
 * through a PStateReport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Intel.SUR.DBAccessLayer;
using Intel.SUR.Common;
using AnalyzerTask;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class PStateSummaries : DailyOrHourlySummariesBase
    {
        public PStateSummaries(SummaryDuration duration)
            : base(duration)
        {
        }

         /// <summary>
         /// Null until Analyze completes; then holds every group's summary in enumeration order.
         /// </summary>
         public List<PStateSummary> Results { get; private set; }

         public override void Analyze(IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> groupedSamples)
         {
             if (groupedSamples == null)
             {
                 throw new ArgumentException("groupedSamples", "PStateSample is null");
             }

             List<PStateSummary> summaries = new List<PStateSummary>();
             foreach (IGrouping<DateTimeGroupByParam, Data<double?>> group in groupedSamples)
             {
                 // Item1 is the socket id and Item2 is the CPU id, both parsed from the counter
                 // description in the group key.
                 var socketIDAndCPUID = GetSocketIDAndCPUID(group.Key.Input);
                 PStateSummary summary = new PStateSummary(socketIDAndCPUID.Item1, socketIDAndCPUID.Item2, group.ToList(), Duration);
                 summary.Summarize();
                 summaries.Add(summary);
             }

             // save results
             this.Results = summaries;

             GeneratePStateReport(summaries);
         }

         private void GeneratePStateReport(List<PStateSummary> summaries)
         {
             PStateReport report = new PStateReport(summaries);
             report.GenerateReport();
         }

         /// <summary>
         /// Splits the text after the last colon on commas and takes the first and last parts. For
         /// example, "A:1,3" gives ("1","3"), and "A:7" with no comma gives ("7","7"). A blank name
         /// or blank last section logs a warning and gives two empty strings.
         /// </summary>
         private Tuple<string,string> GetSocketIDAndCPUID(string counterName)
         {
             if (string.IsNullOrWhiteSpace(counterName))
             {
                 DCADBHelper.Logger.Log(SvcLogger.LogLevel.Warning, "CounterName is null or white spaces");
                 return new Tuple<string,string>(string.Empty, string.Empty); 
             }

             string strSection = counterName.Split(':').LastOrDefault();
             if (string.IsNullOrWhiteSpace(strSection))
             {
                 DCADBHelper.Logger.Log(SvcLogger.LogLevel.Warning, "Cannot find Socket ID and CPU ID from counter name: " + counterName);
                 return new Tuple<string, string>(string.Empty, string.Empty);
             }

             string[] sockIDAndCPUID = strSection.Split(',');
             return new Tuple<string, string>(sockIDAndCPUID.First(), sockIDAndCPUID.Last());
         }


    }
}
