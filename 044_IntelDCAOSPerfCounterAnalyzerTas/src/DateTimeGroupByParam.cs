/*
 * Grouping key that holds a counter description and a year, month, day and hour.
 */
using Intel.SUR.DBAccessLayer;
using Intel.SUR.Common;
using AnalyzerTask;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class DateTimeGroupByParam
    {
        public string Input;
        public int Year;
        public int Month;
        public int Day;
        public int Hour;
    }
}
