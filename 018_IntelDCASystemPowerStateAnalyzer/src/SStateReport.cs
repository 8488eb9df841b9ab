/*
 * Writes one delimited text row per system up or down event to a freshly created report file named
 * from the V8SSTATE prefix. It follows the same layout as the idle report but adds the event's
 * Details column. SystemPowerStat fills Items with S-state events sorted by timestamp and sets
 * DCAGuid and Logger before calling GenerateReport.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Intel.SUR.Common;
using System.IO;
using Intel.SUR.DBAccessLayer;
using System.Linq;

namespace Intel.DCA.SystemPowerStateAnalyzerTask
{
    public class SStateReport
    {
        private string[] ReportHeader = new string[] {"guid",
                                                      "interval_start_utc",
                                                      "interval_end_utc",
                                                      "interval_local_start",
                                                      "interval_local_end",
                                                      "ts",
                                                      "power_state",
                                                      "details"
                                        };
        
        private const string filePrefix = "V8SSTATE";
        public string OutputFolder { get; set; }
        public IEnumerable<SystemPowerStatEvent> Items { get; set; }
        public string DCAGuid { get; set; }

        public SvcLogger Logger { get; set; }

        public void GenerateReport()
        {
            // GetSStates returns null when its input is null, and its filter can also leave
            // nothing; both cases log a warning and write no file.
            if (Items == null || Items.Count() == 0)
            {
                Logger.Log(SvcLogger.LogLevel.Warn, "No Data. Nothing to report here: SStateReport");
                return;
            }

            // The parameterless UTF8Encoding writes no byte order mark, and false truncates an
            // existing file rather than appending.
            using (var sw = new StreamWriter(DCADBHelper.GetReportFileName(filePrefix), false, new UTF8Encoding()))
            {
                foreach (var item in Items)
                {
                    // Enum values print by name, so PowerStateEvent shows SystemUp or SystemDown
                    // and a Details code of 3 shows Suspend.
                    sw.WriteLine(string.Join(CommonHelper.Delimiter,
                                             DCAGuid,
                                             CommonHelper.ToDCAReportString(item.OpenTimeUTC),
                                             CommonHelper.ToDCAReportString(item.CloseTimeUTC),
                                             CommonHelper.ToDCAReportString(item.OpenTimeLocal),
                                             CommonHelper.ToDCAReportString(item.CloseTimeLocal),
                                             CommonHelper.ToDCAReportString(item.Timestamp),
                                             item.PowerStateEvent,
                                             item.Details
                                            ));
                }
            }
        }
    }
}
