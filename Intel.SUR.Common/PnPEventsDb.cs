using System;
using System.Data;
using System.IO;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Scratch database (PnPEvents.atldb in the collector data folder) that passes PnP events from one analyzer task to
    /// another: each row an event (name, start, duration in seconds) and one of its sub-events, e.g. a foreground application.
    /// </summary>
    public class PnPEventsDb : IDisposable
    {
        private const string DbFileName = "PnPEvents.atldb";
        private const string TableName = "PNP_EVENTS";
        private const string ForegroundAppCategory = "FOREGROUND_APP";

        private readonly string _dbFilePath;
        private readonly SvcLogger _logger;
        private DBQueryEngine _engine;

        public PnPEventsDb(string folder, SvcLogger logger)
        {
            _dbFilePath = Path.Combine(folder ?? string.Empty, DbFileName);
            _logger = logger;
        }

        public bool InitConnection()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_dbFilePath)));
            _engine = new DBQueryEngine();
            return _engine.InitDBConnection(_dbFilePath, _logger);
        }

        /// <summary>
        /// Creates the events table empty (the events of an earlier run are dropped).
        /// </summary>
        public void CreatePnPTable()
        {
            _engine.RunQuery("DROP TABLE IF EXISTS " + TableName);
            _engine.RunQuery("CREATE TABLE " + TableName + " (event_name TEXT, ts DATETIME, duration REAL, subevent_category TEXT, " +
                "subevent_name TEXT, subevent_ts DATETIME, subevent_duration REAL)");
        }

        public void AddForegroundAppRow(string eventName, DateTime eventTs, double eventDurationSecs, string appName, DateTime appTs, double appDurationSecs)
        {
            _engine.RunQuery(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "INSERT INTO {0} VALUES ('{1}', '{2}', {3}, '{4}', '{5}', '{6}', {7})", TableName, AnalyzerHelper.QuoteSql(eventName),
                eventTs.ToString(AnalyzerHelper.DateTimeFormatAtlMs), eventDurationSecs, ForegroundAppCategory, AnalyzerHelper.QuoteSql(appName),
                appTs.ToString(AnalyzerHelper.DateTimeFormatAtlMs), appDurationSecs));
        }

        /// <summary>
        /// The events and sub-events: event_name, ts, duration, subevent_category, subevent_name, subevent_ts, subevent_duration.
        /// Null when there are none to read (no task has written them).
        /// </summary>
        public DataTable GetDataTable()
        {
            try
            {
                return _engine.RetrieveTableData("SELECT event_name, ts, duration, subevent_category, subevent_name, subevent_ts, subevent_duration FROM " +
                    TableName + " ORDER BY ts, subevent_ts");
            }
            catch (Exception ex)
            {
                _logger.Log(SvcLogger.LogLevel.Warning, "PnPEventsDb: no events to read: " + ex.Message);
                return null;
            }
        }

        public void Dispose()
        {
            if (_engine != null)
            {
                _engine.CloseDBConnection();
                _engine = null;
            }
        }
    }
}
