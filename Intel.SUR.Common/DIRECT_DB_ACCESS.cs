/*
 * Reads the listed metrics' unsigned counter values from the collector database in one joined
 * query ordered by measurement time. It then folds rows that share a time into one SampleData
 * each. The metric list maps ids to input descriptions, and the method inverts that map so each
 * row's description leads back to its id. The connection is opened first and closed in the finally
 * block on every path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Reads metrics straight from the IDC collector's database as a time series of samples.
    /// </summary>
    public class DIRECT_DB_ACCESS
    {
        /// <summary>
        /// The samples of the listed metrics in time order, one per measurement time; null when the database
        /// cannot be queried.
        /// </summary>
        public List<SampleData> GetSampleData(string dbFilePath, SvcLogger logger, MetricsList metricsList)
        {
            var engine = new DBQueryEngine();
            try
            {
                if (!engine.InitDBConnection(dbFilePath, logger))
                {
                    return null;
                }

                // ToDictionary throws on two metrics with the same description; the catch below
                // then logs it and returns null.
                var ids = metricsList.InputDescriptions.ToDictionary(m => m.Value, m => m.Key);
                // Single quotes are doubled so a description stays one SQL literal, e.g. a'b
                // becomes 'a''b'.
                string query = "SELECT D.MEASUREMENT_TIME, I.INPUT_DESCRIPTION, D.VALUE FROM INPUTS I INNER JOIN COUNTERS_ULL_TIME_DATA D " +
                    "ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID WHERE I.INPUT_DESCRIPTION IN ('" +
                    string.Join("', '", ids.Keys.Select(d => d.Replace("'", "''"))) + "') ORDER BY D.MEASUREMENT_TIME";

                var samples = new List<SampleData>();
                foreach (DataRow row in engine.RetrieveTableData(query).Rows)
                {
                    DateTime time = Convert.ToDateTime(row[0], CultureInfo.InvariantCulture);
                    // The grouping depends on the ORDER BY: times t1, t1, t2 give two samples,
                    // holding two metrics and one.
                    if (samples.Count == 0 || samples.Last().MEASUREMENT_TIMESTAMP != time)
                    {
                        samples.Add(new SampleData(time));
                    }
                    // A negative or non-numeric VALUE makes Convert.ToUInt64 throw, so the whole
                    // call returns null rather than a partial list.
                    samples.Last().Metrics.Add(new MetricData { id = ids[Convert.ToString(row[1])], ival = Convert.ToUInt64(row[2]) });
                }
                return samples;
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Error, "DIRECT_DB_ACCESS GetSampleData failed: " + ex.Message);
                return null;
            }
            finally
            {
                // This also runs after the early return when the connection cannot be opened.
                engine.CloseDBConnection();
            }
        }
    }
}
