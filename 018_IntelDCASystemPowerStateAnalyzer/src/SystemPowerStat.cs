/*
 * Turns raw OS power-state measurements into typed events and writes two reports from them. The
 * task calls ExecuteDBQuery with the four description strings, then Transform, which sorts rows by
 * measurement time and wraps each in an event tied to its session, then Analyze. Analyze splits
 * that one event list into up/down transitions and filtered idle transitions and hands each set to
 * its report class, passing on the folder, guid and logger set on this object.
 */
namespace Intel.DCA.SystemPowerStateAnalyzerTask
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Intel.SUR.Common;
    using Intel.SUR.DBAccessLayer;

    public class SystemPowerStat
    {
        /// <summary>
        /// The description strings the query asks for; each maps to one PowerStateEvents value in
        /// SystemPowerStatEvent.
        /// </summary>
        public static string[] SystemPowerStatInputs = new string[] { STR_OS_IDLE_ON, STR_OS_IDLE_OFF, STR_OS_SSTATE_DOWN, STR_OS_SSTATE_UP };

        public const string STR_OS_IDLE_ON = "OS:::IDLE_ON::";
        public const string STR_OS_IDLE_OFF = "OS:::IDLE_OFF::";
        public const string STR_OS_SSTATE_DOWN = "OS:::SSTATE_DOWN::";
        public const string STR_OS_SSTATE_UP = "OS:::SSTATE_UP::";

        public string OutputFolder { get; set; }

        public string DCAGuid { get; set; }

        public SvcLogger Logger { get; set; }

        public DCADBQueryResult ExecuteDBQuery(DCADataContext db, string[] inputs)
        {
            var query = new DCADBQuery(db, inputs);
            return query.ExecuteQuery();
        }

        public IEnumerable<SystemPowerStatEvent> Transform(DCADBQueryResult queryResult)
        {
            if (queryResult == null ||
                queryResult.UnsignedLongData == null)
            {
                Logger.Log(SvcLogger.LogLevel.Warn, "No query result for SystemPowerStat events");
                return null;
            }

            // Select is deferred, so events are built only when a report enumerates them; a
            // session id missing from Sessions throws KeyNotFoundException at that moment.
            return queryResult.UnsignedLongData.OrderBy(d => d.MeasurementTime).AsEnumerable().Select(d => new SystemPowerStatEvent(d, queryResult.Sessions));
        }

        private IEnumerable<SystemPowerStatEvent> GetSStates(IEnumerable<SystemPowerStatEvent> data)
        {
            if (data == null)
                return null;

            return data.Where(d => SystemPowerStatEvent.IsSState(d)).OrderBy(d => d.Timestamp);
        }

        private IEnumerable<SystemPowerStatEvent> GetIdleStates(IEnumerable<SystemPowerStatEvent> data)
        {
            var arrSPS = data.ToArray();
            var output = new List<SystemPowerStatEvent>();
            var totalCount = data.Count();
            for (int i=0;i<totalCount;i++)
            {
                var event0 = arrSPS[i];
                if (!SystemPowerStatEvent.IsIdleState(event0))
                    continue;

                if (i == (totalCount - 1))
                {
                    //last record
                    output.Add(event0);
                }
                else
                {
                    var event1 = arrSPS[i + 1];
                    // An idle event is kept if the next record in the full list is also idle, or
                    // if that next record comes more than 10 seconds later; IdleStart at 12:00:00
                    // followed by SystemDown at 12:00:05 is dropped, but kept if SystemDown comes
                    // at 12:00:15.
                    if (SystemPowerStatEvent.IsIdleState(event1) || ((event1.Timestamp - event0.Timestamp).TotalSeconds > 10))
                    {
                        output.Add(event0);
                    } 
                }
                       
            }
            return output;
        }

        public void GenerateSStateReport(IEnumerable<SystemPowerStatEvent> data)
        {
            var sr = new SStateReport() { OutputFolder = OutputFolder, DCAGuid = DCAGuid, Logger = Logger, Items = data };
            sr.GenerateReport();
        }

        public void GenerateIdleStateReport(IEnumerable<SystemPowerStatEvent> data)
        {
            var ir = new IdleStateReport() { OutputFolder = OutputFolder, DCAGuid = DCAGuid, Logger = Logger, Items = data };
            ir.GenerateReport();
        }

        public void Analyze(IEnumerable<SystemPowerStatEvent> data)
        {
            if (data == null)
            {
                Logger.Log(SvcLogger.LogLevel.Warn, "Nothing to analyze");
                return;
            }

            // Both reports draw on the same data; GetIdleStates would throw on null, which the
            // check above rules out.
            GenerateSStateReport(GetSStates(data));
            GenerateIdleStateReport(GetIdleStates(data));
        }
    }
}
