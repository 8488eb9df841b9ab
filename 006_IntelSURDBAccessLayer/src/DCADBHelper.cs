/*
 * Static helper, shared through static properties, that opens a DCADataContext and runs LINQ
 * queries on it. Initialize must run first, because every connection and file-name path depends on
 * the folder it stores. GetDBConnectionString builds a SQLite connection string from the folder
 * and file name, and GetDCADataContext opens a context that is read-only unless tracking is
 * requested. The query helpers join INPUT_LIBRARIES to INPUTS on library id plus session id,
 * narrow counter rows to time windows, and build Session objects from DB_META_DATA timestamp rows.
 * Most of them return deferred queries, so the context must stay open until they are enumerated.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.SQLite.Linq;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Intel.SUR.Common;

#region DB_File

namespace Intel.SUR.DBAccessLayer
{
    public partial class DCADBHelper
    {
        /// <summary>
        /// Set only by Initialize; GetDCADataContext writes its failure reports through it.
        /// </summary>
        public static SvcLogger Logger { get; private set; }
        public static string DCAGuid { get; private set; }
        /// <summary>
        /// Blank until Initialize runs; while blank, the connection and file-name helpers throw
        /// InvalidOperationException.
        /// </summary>
        private static string DbFolder { get; set; }

        private static string DbName { get; set; }

        /// <summary>
        /// All four arguments are checked before any is assigned, so a throw leaves the earlier
        /// values in place; a later call replaces them for every caller in the process.
        /// </summary>
        public static void Initialize(string dbFolder, string dbName, SvcLogger logger, string dcaGuid)
        {
            if (string.IsNullOrWhiteSpace(dbFolder))
            { throw new ArgumentException("dbFolder is null or empty"); }

            if (string.IsNullOrWhiteSpace(dbName))
            { throw new ArgumentException("dbName is null or empty"); }

            if (logger == null)
            { throw new ArgumentNullException("logger is null"); }

            if (string.IsNullOrWhiteSpace(dcaGuid))
            { throw new ArgumentException("dcaGuid is null or empty"); }

            DbFolder = dbFolder;
            DbName = dbName;
            Logger = logger;
            DCAGuid = dcaGuid;
        }

        #region Databases Helper

        /// <summary>
        /// With DbFolder "C:\data" and DbName "dca.db", this gives "Data
        /// Source=C:\data\dca.db;Pooling=false;". The trailing semicolon lets GetDCADataContext
        /// append more keys.
        /// </summary>
        private static string GetDBConnectionString()
        {
            if (String.IsNullOrWhiteSpace(DbFolder))
            {
                throw new InvalidOperationException("DbFolder has not been set");
            }

            string connectionString = @"Data Source=" + Path.Combine(DbFolder, DbName) + ";";

            // speed optimization, we're no MT and won't need the lock in the connection
            connectionString += @"Pooling=false;";

            // NOTE: We assume that the file already exist in the DB folder.

            return connectionString;
        }

        /// <summary>
        /// With the default false, "Read Only=True;" is appended, so callers that write must pass
        /// true. Any exception, including an uninitialized folder, is caught and logged as
        /// Critical, and null is returned, so callers must check the result.
        /// </summary>
        public static DCADataContext GetDCADataContext(bool objectTrackingEnabled = false)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(DbFolder))
                {
                    throw new InvalidOperationException("DbFolder has not been set.");
                }

                string connectionString = GetDBConnectionString();
                if (!objectTrackingEnabled)
                {
                    connectionString += @"Read Only=True;";
                }

                DCADataContext entities = new DCADataContext(connectionString);
                return entities;
            }
            catch (Exception ex)
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Critical, "Failed to create DCADataContext. Details: " + ex.ToString());
                return null;
            }
        }

        #endregion

        #region DCAData DBContext

        /// <summary>
        /// Generates the full path and filename of a EnergyCheckers DB
        /// </summary>
        /// <param name="filePrefix">The prefix of the db file.</param>
        /// <returns></returns>
        public static string GetReportFileName(string filePrefix)
        {
            // Only null or empty is rejected here; the prefix is upper-cased and given the ".V8"
            // extension and "_" separator.
            if (string.IsNullOrEmpty(filePrefix))
                throw new ArgumentException("filePrefix is null or empty.", "filePrefix");

            if (string.IsNullOrWhiteSpace(DbFolder))
                throw new InvalidOperationException("DbFolder is null or empty");
            return Path.Combine(DbFolder, CommonHelper.GenerateDCAStandardFilename(filePrefix.ToUpper(), ".V8", "_"));
        }

        /// <summary>
        /// The window is symmetric: timestamp 12:00:00 with 30 seconds gives 11:59:30 to 12:00:30,
        /// both ends inclusive.
        /// </summary>
        public static IQueryable<Data<T>> GetILDataWithTimeRange<T>(DCADataContext db, System.Linq.IQueryable<ICOUNTERS_TIME_DATA<T>> dataTable, string[] inputNames, DateTime timestamp, int timeWindowInSeconds)
        {
            var timeRange = GetTimeRange(timestamp, timeWindowInSeconds);
            return GetILDataWithTimeRange<T>(db, dataTable, inputNames, timeRange.Item1, timeRange.Item2);
        }

        public static IQueryable<Data<T>> GetILDataWithTimeRange<T>(DCADataContext db, System.Linq.IQueryable<ICOUNTERS_TIME_DATA<T>> dataTable, string[] inputNames, DateTime start, DateTime end)
        {
            // The filter is composed onto the query, so nothing runs against the database until
            // the result is enumerated.
            var result = GetILData<T>(db, dataTable, inputNames).Where(d => d.MeasurementTime >= start && d.MeasurementTime <= end);
            return result;
        }

        /// <summary>
        /// Returns one range per timestamp in input order, without merging overlapping windows; an
        /// empty list gives an empty result. A negative window makes start later than end, so a
        /// range built from it matches no rows.
        /// </summary>
        public static List<Tuple<DateTime, DateTime>> GetTimeRanges(List<DateTime> timestamps, int timeWindowInSeconds)
        {
            List<Tuple<DateTime, DateTime>> timeRanges = new List<Tuple<DateTime, DateTime>>();
            TimeSpan timeWindow = new TimeSpan(0, 0, timeWindowInSeconds);
            foreach (var ts in timestamps)
            {
                timeRanges.Add(GetTimeRange(ts, timeWindow));
            }
            return timeRanges;
        }

        private static Tuple<DateTime, DateTime> GetTimeRange(DateTime timestamp, int timeWindowInSeconds)
        {
            TimeSpan timeWindow = new TimeSpan(0, 0, timeWindowInSeconds);
            return GetTimeRange(timestamp, timeWindow);
        }

        /// <summary>
        /// Subtracting from a timestamp near DateTime.MinValue, or adding near MaxValue, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static Tuple<DateTime, DateTime> GetTimeRange(DateTime timestamp, TimeSpan timeWindow)
        {
            return new Tuple<DateTime, DateTime>(timestamp - timeWindow, timestamp + timeWindow);
        }

        /// <summary>
        /// get all ILs in the datafile
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static IEnumerable<ILInput> ReloadILInputs(DCADataContext db)
        {
            // Matching on both library id and session id pairs each input only with the library
            // row from its own session. AsEnumerable moves the ILInput constructor call into
            // memory, since LINQ to Entities cannot translate it, and the query re-runs on each
            // enumeration.
            var ILs = (from il in db.INPUT_LIBRARIES
                       join i in db.INPUTS on new { il.ID_INPUT_LIBRARY, il.SESSION_ID } equals
                           new { i.ID_INPUT_LIBRARY, i.SESSION_ID }
                       select new { il, i }).AsEnumerable()
                      .Select(x => new ILInput(x.il.NAME, x.il.ID_INPUT_LIBRARY, x.i.INPUT_DESCRIPTION, x.i.ID_INPUT, x.i.SESSION_ID, (long)x.i.INPUT_TYPE));
            return ILs;
        }

        /// <summary>
        /// loads all IL/INPUTS that contain a given description
        /// </summary>
        /// <param name="db"></param>
        /// <param name="descriptions"></param>
        /// <returns></returns>
        public static IEnumerable<ILInput> GetILInputsByDescription(DCADataContext db, string[] descriptions)
        {
            // Contains becomes an IN test on the stored description, so matching is exact and
            // case-sensitive as stored.
            var result = (from il in db.INPUT_LIBRARIES
                          join i in db.INPUTS on new { il.ID_INPUT_LIBRARY, il.SESSION_ID } equals
                              new { i.ID_INPUT_LIBRARY, i.SESSION_ID }
                          where descriptions.Contains(i.INPUT_DESCRIPTION)
                          select new { il, i }).AsEnumerable()
                         .Select(x => new ILInput(x.il.NAME, x.il.ID_INPUT_LIBRARY, x.i.INPUT_DESCRIPTION, x.i.ID_INPUT, x.i.SESSION_ID, (long)x.i.INPUT_TYPE));
            return result;
        }

        /// <summary>
        /// returns all Inputs for a given inputlibrary name
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ilName"></param>
        /// <returns></returns>
        public static string[] GetInputNameIDsByInputLibraryName(DCADataContext db, string ilName)
        {
            // Runs at once because of ToArray. The library name is compared upper-cased on both
            // sides, and descriptions from every session holding that library are returned, so
            // repeats can occur.
            var result = (from il in db.INPUT_LIBRARIES
                          join i in db.INPUTS on new { il.ID_INPUT_LIBRARY, il.SESSION_ID } equals
                              new { i.ID_INPUT_LIBRARY, i.SESSION_ID }
                          where il.NAME.ToUpper() == ilName.ToUpper()
                          select i.INPUT_DESCRIPTION
                             ).ToArray();
            return result;
        }

        public static IQueryable<INPUT> GetInputByDescriptions(DCADataContext db, string[] descriptions)
        {
            // Only the column is upper-cased, so the descriptions passed in must already be upper
            // case to match.
            var result = db.INPUTS.Where(i => descriptions.Contains(i.INPUT_DESCRIPTION.ToUpper()));
            return result;
        }

        public static string GetInputLibraryNameById(DCADataContext db, int id)
        {
            // If the id occurs in several sessions, no ordering fixes which name comes back;
            // returns null when there is none.
            var ilName = db.INPUT_LIBRARIES.Where(i => i.ID_INPUT_LIBRARY == id).Select(i => i.NAME);
            return ilName.FirstOrDefault();
        }

        #endregion

        #region Session related supporting functions

        public static Dictionary<long, Session> GetSessions(DCADataContext db)
        {
            // Keeps only non-null rows whose KEY is one of the four session timestamp keys, then
            // builds one Session per SESSION_ID. For example, OPEN_TIME_UTC and CLOSE_TIME_UTC
            // rows for session 5 give Session 5 with two entries. DateTime.Parse follows the
            // current culture and throws on bad text, and a repeated key within one session throws
            // ArgumentException.
            var sessions = db.DB_META_DATA.
                    Where(s => s.VALUE != null && Session.SessionTimestampStrings.Contains(s.KEY)).
                    GroupBy(s => s.SESSION_ID).
                    Select(grp => grp).
                    ToDictionary(grp => grp.Key, grp => new Session { SessionId = grp.Key, timeTable = grp.ToDictionary(c => c.KEY, c => DateTime.Parse(c.VALUE)) });

            return sessions;
        }
        #endregion
    }
}
#endregion
