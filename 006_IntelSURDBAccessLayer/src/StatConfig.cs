using System;
using System.Data;
using System.Linq;
using System.Text;
using AnalyzerTask;

namespace Intel.SUR.DBAccessLayer
{
    /// <summary>
    /// The StatConfig class is designed to aggregate counter data from an IDC database. It
    /// starts with a datatable of _CounterTypes.DoubleTimeData (this datatable should not be exposed to
    /// the class consumer, so design/implement accordingly), which contains all counter data, of type
    /// double, along with the following fields:
    ///         MEASUREMENT_TIME, INPUT_DESCRIPTION, ID_INPUT, SESSION_ID.  
    /// From there:
    ///     1.) The consumer can define how many fields to group by (metric vs. MEASUREMENT_TIME),
    ///     2.) further subdivide the DataTable by adding more INPUT_DESCRIPTIONs, or search for a 
    ///         subset of metrics within a broader set of metrics,
    ///     3.) apply various calcs, per time group accross each individual metric (minimum, maximum, average, count, value bins).
    /// </summary>
    public class StatConfig
    {
        #region class constants

        /// <summary>
        /// Matched exactly against INPUT_DESCRIPTION to pick the rows that fill the ___TDP
        /// temporary table.
        /// </summary>
        private const string _TDP_INPUT_NAME    = "HW_META:::BASETDP:WATTS:";
        /// <summary>
        /// Must equal the table name written literally in SELECT_DEPENDENCY, since JOIN_ON joins by
        /// this name.
        /// </summary>
        private const string _TDP_ALIAS_NAME    = "___TDP";
        private const string _TDP_USE_ALIAS     = "T";
        /// <summary>
        /// Must equal the column alias written literally in SELECT_DEPENDENCY.
        /// </summary>
        private const string _TDP_FIELD_NAME    = "TDP_VALUE";
        private const string _TDP_FIELD_ALIAS   = "tdp";
        private const string _COUNTER_ALIAS_NAME = "C";
        private const string _INPUT_TABLE_NAME   = "INPUTS";
        private const string _INPUT_ALIAS_NAME   = "I";
        private const string _INPUT_ALIAS_SESSION= "S";
        private const string _COUNTER_VALUE_FIELD = "VALUE";
        private const string _COUNTER_VALUE_ALIAS = "Value";
        private const string _COUNTER_MEASTIME_FIELD = "MEASUREMENT_TIME";
        /// <summary>
        /// GROUP_BY and ORDER_BY refer to this alias as the literal "dt", so the two must stay
        /// equal.
        /// </summary>
        private const string _COUNTER_MEASTIME_ALIAS = "dt";
        private const string _COUNTER_PRIVATE_FIELD  = "PRIVATE_DATA";
        /// <summary>
        /// GROUP_BY writes this alias literally as "instance".
        /// </summary>
        private const string _COUNTER_PRIVATE_ALIAS  = "instance";
        private const string _INPUT_NAME_FIELD  = "INPUT_DESCRIPTION";
        private const string _INPUT_NAME_ALIAS  = "name";
        private const string _INPUT_ID_FIELD    = "ID_INPUT";
        private const string _INPUT_ID_ALIAS    = "id";
        private const string _INPUT_SESSION_FIELD = "SESSION_ID";
        /// <summary>
        /// GROUP_BY writes this alias literally as "session".
        /// </summary>
        private const string _INPUT_SESSION_ALIAS = "session";
        private const string _COUNTER_MIN_ALIAS   = "min_val";
        private const string _COUNTER_MAX_ALIAS   = "max_val";
        private const string _COUNTER_AVG_ALIAS   = "avg_val";
        private const string _COUNTER_COUNT_ALIAS = "rec_cnt";

        #endregion

        #region private member declarations

        private string V8Header;
        private AnalyzerTaskExecutionOptions options;
        private string metric_name;

        /// <summary>
        /// Indexed by (int)CounterType in COUNTERS_TABLE, so the order must match _CounterTypes
        /// exactly.
        /// </summary>
        string[] CounterTypeTables = {
            "COUNTERS_BLOB_TIME_DATA",
            "COUNTERS_DOUBLE_TIME_DATA",
            "COUNTERS_LL_TIME_DATA",
            "COUNTERS_STRING_TIME_DATA",
            "COUNTERS_ULL_TIME_DATA",
            "COUNTERS_UUID_TIME_DATA"
        };

        #endregion

        public enum _AggregationTypes { 
            None,
            Day
        }

        public _CounterTypes CounterType = _CounterTypes.DoubleTimeData;

        /// <summary>
        /// Order must match CounterTypeTables; adding or reordering a member without changing that
        /// array selects the wrong table.
        /// </summary>
        public enum _CounterTypes { 
            BlobTimeData,
            DoubleTimeData,
            LLTimeData,
            StringTimeData,
            ULLTimeData,
            UUIDTimeData
        } 

        /// <summary>
        /// Day makes addfield reduce MEASUREMENT_TIME to a 'YYYY-MM-DD' string, so the default
        /// GROUP BY dt groups per day.
        /// </summary>
        public _AggregationTypes AggregationType = _AggregationTypes.None;

        /// <summary>
        /// initialize all class variables
        /// </summary>
        /// <param name="_v8">V8 header</param>
        /// <param name="_o">analyzer task execution options</param>
        public void Initialize(string _v8, AnalyzerTaskExecutionOptions _o)
        {
            // Build and SendToFile read options without a null check, so this must be called
            // first.
            V8Header = _v8;
            options = _o;
        }

        /// <summary>
        /// include metric in main WHERE ... IN clause
        /// </summary>
        /// <param name="m">name of metric</param>
        public void MetricName(string m) { metric_name = m; }

        /// <summary>
        /// include metric in main WHERE ... LIKE clause
        /// </summary>
        /// <param name="m">name of metric</param>
        public void MetricLike(string m) { use_like = true; metric_name = m; }

        /// <summary>
        /// include metric in main WHERE ... NOT LIKE clause
        /// </summary>
        /// <param name="m">name of metric</param>
        public void MetricNotLike(string m) { use_like = true; use_not = true; metric_name = m; }

        /// <summary>
        /// change to using where [ ... ] IN clause
        /// </summary>
        /// <param name="m">name of metric</param>
        public void Metric(string m) { use_like = false; use_not = false; metric_name = m; }

        /// <summary>
        /// change to using where [ ... ] _NOT_ IN clause
        /// </summary>
        /// <param name="m">name of metric</param>
        public void MetricNot(string m) { use_like = false; use_not = true; metric_name = m; }

        /// <summary>
        /// customize ordering in the final result set
        /// </summary>
        /// <param name="o">custom order clause</param>
        public void OrderBy(string o) { order_by = o; }

        /// <summary>
        /// customize the grouping fields in the final result set
        /// </summary>
        /// <param name="g">all fields that should be in the final query's GROUP BY clause</param>
        public void GroupBy(string g) { group_by = g; }

        /// <summary>
        /// turn ON the RAP condition adjust in the query
        /// </summary>
        public void UseRAP() { use_tdp = true;                   }

        /// <summary>
        /// turn OFF the RAP condition adjust in the query
        /// </summary>
        public void RemoveRAP() { use_tdp = false;               }

        /// <summary>
        /// add PRIVATE_DATA to the private data is used in the
        /// aggregate function results defined
        /// </summary>
        public void AddInstance() { use_private_data = true;     }

        /// <summary>
        /// remove instances from aggregated data
        /// </summary>
        public void RemoveInstance() { use_private_data = false; }

        /// <summary>
        /// add session id to the grouped aggregate query results
        /// </summary>
        public void AddSession() { use_session_id = true;        }

        /// <summary>
        /// remove session from the grouped aggregate query results
        /// </summary>
        public void RemoveSession() { use_session_id = false;    }

        /// <summary>
        /// minimum value added to aggregate results
        /// </summary>
        public void AddMinimumValue() { add_min_val_column = true;  }

        /// <summary>
        /// minimum value removed from aggregate results
        /// </summary>
        public void RemoveMinimumValue() { add_min_val_column = false; }

        /// <summary>
        /// maximum value added to aggregate results
        /// </summary>
        public void AddMaximumValue() { add_max_val_column = true; }

        /// <summary>
        /// maximum value removed from aggregate results
        /// </summary>
        public void RemoveMaximumValue() { add_max_val_column = false; }

        /// <summary>
        /// average value added to aggregate results
        /// </summary>
        public void AddAverageValue() { add_mean_val_column = true; }

        /// <summary>
        /// average value removed from aggregate results
        /// </summary>
        public void RemoveAverageValue() { add_mean_val_column = false; }

        /// <summary>
        /// number of records (aka sample size) added to aggregate results
        /// </summary>
        public void AddRecordCount() { add_val_count_column = true; }

        /// <summary>
        /// number of records removed from aggregate results
        /// </summary>
        public void RemoveRecordCount() { add_val_count_column = false; }

        /// <summary>
        /// sets rounding precision for average values
        /// </summary>
        /// <param name="decimals">number of decimal values to precisely state</param>
        public void SetPrecision(int decimals)
        {
            // Zero and negatives become 0, and 0 disables rounding because every check uses
            // val_precision > 0.
            val_precision = decimals > 0 ? decimals : 0;
        }

        /// <summary>
        /// removes rounding precision, allowed the datatype to dictate the decimal percision
        /// </summary>
        public void RemovePrecision()
        {
            // Any value at or below zero means no ROUND and no rounding of bin bounds; -1 is the
            // default.
            val_precision = -1;
        }

        /// <summary>
        /// add min/max ranges, used when building the query
        /// </summary>
        /// <param name="name">the root column name, if more than one column is needed, 
        /// the following pattern is used [root name]_#</param>
        /// <param name="min_multiplier">value to assume for minimum range</param>
        /// <param name="max_multiplier">value to assume for maximum range</param>
        /// <param name="no_of_columns">total number of columns to partition</param>
        /// <param name="bin_col_start">starting columns ordinal for naming columns</param>
        public void AddBinRange(string name, double min_multiplier, double max_multiplier, int no_of_columns, int bin_col_start = 0)
        {
            // Columns are created only on the first call, so a nonzero column count in
            // DATA_COLUMNS means at least one bin row exists.
            if (bin_ranges.Columns.Count == 0)
            {
                bin_ranges.Columns.Add(_INPUT_NAME_ALIAS, typeof(string));
                bin_ranges.Columns.Add(_COUNTER_MIN_ALIAS, typeof(double));
                bin_ranges.Columns.Add(_COUNTER_MAX_ALIAS, typeof(double));
                bin_ranges.Columns.Add("columns", typeof(int));
                bin_ranges.Columns.Add("start", typeof(int));
            }
            // The value order must match the column order added above.
            bin_ranges.Rows.Add(new object[] { name, min_multiplier, max_multiplier, no_of_columns, bin_col_start });
        }

        private string SELECT_DEPENDENCY
        {
            get
            {
                string _s = string.Empty;

                if (use_tdp)
                {
                    // SQLite syntax (DROP TABLE IF EXISTS, temporary table). It runs in the same
                    // batch as the SELECT so ___TDP exists before the join uses it.
                    _s = @"

                            DROP TABLE IF EXISTS ___TDP;

                            CREATE TEMPORARY TABLE ___TDP
                            AS
                                SELECT
                                    TDPC.VALUE AS TDP_VALUE
                                    FROM COUNTERS_DOUBLE_TIME_DATA TDPC
                                    WHERE TDPC.ID_INPUT IN
                                    (
                                        SELECT TIN.ID_INPUT FROM INPUTS TIN WHERE TIN.INPUT_DESCRIPTION = '" + _TDP_INPUT_NAME + @"'
                                    )
                            ;

                        ";
                }
                return _s;
            }
        }
        private string addfield(string table, string field, string alias, bool delim)
        {
            string _s = string.Empty;
            string _d = delim ? ", " : string.Empty;
            // strftime('%Y-%m-%d', ...) turns a timestamp such as 2020-05-01 13:45:00 into
            // 2020-05-01.
            if (AggregationType == _AggregationTypes.Day && field.Equals(_COUNTER_MEASTIME_FIELD))
            {
                _s = string.Format("{0} strftime('%Y-%m-%d',{1}.{2}) AS {3}",
                    _d,
                    table,
                    field,
                    alias);
            }
            else
            {
                _s = string.Format("{0}{1}.{2} AS {3}",
                    _d,
                    table,
                    field,
                    alias
                );
            }
            return _s;
        }
        private string addfunc(string fn, string field, string alias, bool delim, bool use_as = true)
        {
            string _d = delim ? ", " : string.Empty;
            // COUNT is never wrapped in ROUND, and rounding applies only when an alias is emitted.
            if (val_precision > 0 & use_as && ! fn.Equals("COUNT"))
            {
                return string.Format("{0}ROUND({1}({2}),{3}) AS {4}",
                    _d,
                    fn,
                    field,
                    val_precision,
                    alias
                );
            }
            else if (use_as)
            {
                return string.Format("{0}{1}({2}) AS {3}",
                    _d,
                    fn,
                    field,
                    alias
                );
            }
            else
            {
                return string.Format("{0}{1}({2})", _d, fn, field);
            }

        }
        private string addbin(double min, double max, string name, bool delim, bool use_max = false)
        {
            string _d = delim ? ", " : string.Empty;
            string _s = string.Empty;

            if (use_tdp)
            {
                // With TDP the bounds are multipliers of T.TDP_VALUE. For min 0.5 and max 0.75
                // this counts VALUE >= TDP*0.5 AND VALUE < TDP*0.75, so the lower bound is
                // inclusive and the upper is exclusive.
                if (max > min)
                {
                    _s = string.Format("{0}COUNT(CASE WHEN {1} >= {2}.{3} * {4} AND {1} < {2}.{3} * {5} THEN {1} END) AS {6}",
                        _d,
                        _COUNTER_VALUE_FIELD,
                        _TDP_USE_ALIAS,
                        _TDP_FIELD_NAME,
                        min,
                        max,
                        name
                    );
                }
                else
                {
                    _s = string.Format("{0}COUNT(CASE WHEN {1} >= {2}.{3} * {4} THEN {1} END) AS {5}",
                        _d,
                        _COUNTER_VALUE_FIELD,
                        _TDP_USE_ALIAS,
                        _TDP_FIELD_NAME,
                        min,
                        name
                    );
                }
            }
            else
            {
                if (max > min)
                {
                    _s = string.Format("{0}COUNT(CASE WHEN {1} >= {2} AND {1} < {3} THEN {1} END) AS {4}",
                        _d,
                        _COUNTER_VALUE_FIELD,
                        min,
                        max,
                        name
                    );
                }
                else if (max != min)
                {
                    _s = string.Format("{0}COUNT(CASE WHEN {1} >= {2} THEN {1} END) AS {3}",
                        _d,
                        _COUNTER_VALUE_FIELD,
                        min,
                        name
                    );
                }
                else
                {
                    // With max == min every non-null VALUE is counted.
                    _s = string.Format("{0}COUNT({1}) AS {2}",
                        _d,
                        _COUNTER_VALUE_FIELD,
                        name
                    );
                }
            }

            return _s;
        }
        private string DATA_COLUMNS {
            get
            {
                string _s = string.Empty;

                // Value, time, name and id are always added, so _s is never empty after this and
                // later columns always get a leading comma.
                _s += addfield(_COUNTER_ALIAS_NAME, _COUNTER_VALUE_FIELD,   _COUNTER_VALUE_ALIAS,   (_s.Length > 0));
                _s += addfield(_COUNTER_ALIAS_NAME, _COUNTER_MEASTIME_FIELD,_COUNTER_MEASTIME_ALIAS,(_s.Length > 0));
                _s += addfield(_INPUT_ALIAS_NAME,   _INPUT_NAME_FIELD,      _INPUT_NAME_ALIAS,      (_s.Length > 0));
                _s += addfield(_INPUT_ALIAS_NAME,   _INPUT_ID_FIELD,        _INPUT_ID_ALIAS,        (_s.Length > 0));

                if (use_session_id)
                {
                    _s += addfield(_INPUT_ALIAS_NAME,   _INPUT_SESSION_FIELD,   _INPUT_SESSION_ALIAS,   (_s.Length > 0));
                }

                if (use_tdp)
                {
                    _s += addfield(_TDP_USE_ALIAS,      _TDP_FIELD_NAME,    _TDP_FIELD_ALIAS,       (_s.Length > 0));
                }

                if (use_private_data)
                {
                    _s += addfield(_COUNTER_ALIAS_NAME, _COUNTER_PRIVATE_FIELD, _COUNTER_PRIVATE_ALIAS, (_s.Length > 0));
                }

                if (add_min_val_column)
                {
                    _s += addfunc("MIN", _COUNTER_VALUE_FIELD, _COUNTER_MIN_ALIAS, (_s.Length > 0), true);
                }

                if (add_max_val_column)
                {
                    _s += addfunc("MAX", _COUNTER_VALUE_FIELD, _COUNTER_MAX_ALIAS, (_s.Length > 0), true);
                }

                if (add_mean_val_column)
                {
                    _s += addfunc("AVG", _COUNTER_VALUE_FIELD, _COUNTER_AVG_ALIAS, (_s.Length > 0), true);
                }

                if (add_val_count_column)
                {
                    _s += addfunc("COUNT", _COUNTER_VALUE_FIELD, _COUNTER_COUNT_ALIAS, (_s.Length > 0), true);
                }

                if (bin_ranges.Columns.Count > 0)
                {
                    foreach (System.Data.DataRow row_ in bin_ranges.Rows)
                    {
                        double _min_mult = Convert.ToDouble(row_[_COUNTER_MIN_ALIAS]);
                        double _max_mult = Convert.ToDouble(row_[_COUNTER_MAX_ALIAS]);

                        string _root_name = Convert.ToString(row_[_INPUT_NAME_ALIAS]);

                        // Values outside the Int16 range throw OverflowException here.
                        int _col_cnt = Convert.ToInt16(row_["columns"]);
                        int _col_strt = Convert.ToInt16(row_["start"]);

                        // A column count below 1 still produces one bin.
                        if (_col_cnt < 1) { _col_cnt = 1; }

                        // Without TDP, min + max == 0 makes the width 1/count instead of
                        // (max-min)/count. For 0,0,4 the bins are [0,0.25) up to [0.75,1.0). For
                        // -1,1,4 the width is also 0.25, so the bins run from -1 to 0.
                        _use_max = (! use_tdp) && (_min_mult + _max_mult == 0);

                        double _col_range = 0;

                        if (_use_max)
                        {
                            _col_range = 1.0 / (double)_col_cnt;
                        } else {
                            // For min 0.5, max 1.0 and 5 columns the width is 0.1, giving
                            // [0.5,0.6) through [0.9,1.0).
                            _col_range = (_max_mult - _min_mult) / (double)_col_cnt;
                        }

                        // Only the multipliers are rounded. The width was computed beforehand and
                        // is not rounded, so later bin edges accumulate unrounded steps.
                        if (val_precision > 0)
                        {
                            _min_mult = Math.Round(_min_mult, val_precision);
                            _max_mult = Math.Round(_max_mult, val_precision);
                        }

                        double _min = _min_mult;
                        double _max = _min_mult + _col_range;

                        string _name;

                        StringBuilder _sb = new StringBuilder(); // one StringBuilder per row, not string concatenation (performance)

                        for (int listc = 0; listc < _col_cnt; listc++)
                        {
                            // With root "bin" and start 3 the names are bin_3, bin_4, and so on.
                            _name = _root_name + "_" + (_col_strt + listc).ToString();
                            // The delimiter tests _s rather than _sb. _s already holds the fixed
                            // columns, so every bin gets a comma.
                            _sb.Append(addbin(_min, _max, _name, (_s.Length > 0), _use_max));
                            _min = _max;
                            _max += _col_range;
                        }

                        _s += _sb.ToString();
                    }
                }

                return _s;
            }
        }
        private string COUNTERS_TABLE
        {
            get
            {
                // For example, DoubleTimeData (1) gives "COUNTERS_DOUBLE_TIME_DATA C".
                return CounterTypeTables[(int) CounterType] + " " + _COUNTER_ALIAS_NAME;
            }
        }
        private string JOIN_ON
        {
            get
            {
                string _s = string.Empty; 
                string _x = string.Empty;

                // This join has no ON condition, so each counter row is paired with every row of
                // ___TDP.
                if (use_tdp)
                {
                    _x = string.Format("JOIN {0} {1}",
                        _TDP_ALIAS_NAME,
                        _TDP_USE_ALIAS
                    );
                }

                if (use_session_id)
                {
                    // With sessions on, input rows must match on both ID_INPUT and SESSION_ID.
                    _s = string.Format("INNER JOIN {0} {1} ON {1}.{2} = {3}.{2} AND {1}.{4} = {3}.{4} {5}",
                        _INPUT_TABLE_NAME,
                        _INPUT_ALIAS_NAME,
                        _INPUT_ID_FIELD,
                        _COUNTER_ALIAS_NAME,
                        _INPUT_SESSION_FIELD,
                        _x
                    );
                }
                else
                {
                    _s = string.Format("INNER JOIN {0} {1} ON {1}.{2} = {3}.{2} {4}",
                        _INPUT_TABLE_NAME,
                        _INPUT_ALIAS_NAME,
                        _INPUT_ID_FIELD,
                        _COUNTER_ALIAS_NAME,
                        _x
                    );
                }

                return _s;
            }
        }
        private string _IN_LIKE
        {
            get
            {
                string _s = use_like ? "LIKE" : "IN";
                if (use_not)
                {
                    _s = "NOT " + _s;
                }
                // For example, LIKE together with NOT gives "I.INPUT_DESCRIPTION NOT LIKE".
                _s = _INPUT_ALIAS_NAME + "." + _INPUT_NAME_FIELD + " " + _s;
               
                return _s;
            }
        }
        private bool use_like = false;
        private bool use_not = false;
        private static string escape_quotes(string s)
        {
            // Doubles single quotes for SQL string literals; null is returned unchanged.
            return s == null ? s : s.Replace("'", "''");
        }
        private string METRIC_SCOPE
        {
            get
            {
                string _s;
                // LIKE wraps the name as ('%name%'), so it matches anywhere in INPUT_DESCRIPTION.
                if (use_like)
                {
                    _s = "('%" + escape_quotes(metric_name) + "%')";
                }
                else if (metric_name.StartsWith("("))
                {
                    // A value starting with "(" is used verbatim as a complete list and is not
                    // escaped.
                    _s = metric_name; 
                }
                else if (metric_name.StartsWith("'"))
                {
                    // A value starting with a quote is taken as an already-quoted list, e.g.
                    // 'a','b' becomes ('a','b').
                    _s = "(" + metric_name + ")";
                }
                else
                {
                    _s = "('" + escape_quotes(metric_name) + "')";
                }
                return _IN_LIKE + _s;
            }
        }
        private string order_by = string.Empty;
        private string group_by = string.Empty;
        private bool use_tdp = false;
        private bool use_private_data = false;
        /// <summary>
        /// Sessions are included by default; the other options start off.
        /// </summary>
        private bool use_session_id = true;
        private bool add_min_val_column = false;
        private bool add_max_val_column = false;
        private bool add_mean_val_column = false;
        private bool add_val_count_column = false;
        private int  val_precision = -1;
        /// <summary>
        /// Recomputed for each bin row in DATA_COLUMNS.
        /// </summary>
        private bool _use_max = false;
        private System.Data.DataTable bin_ranges = new System.Data.DataTable();
        private string GROUP_BY
        {
            get
            {
                string _s = "GROUP BY ";
                // An empty group_by means dt, plus instance and session when those columns are
                // selected. A custom value replaces all of these, so it must still cover every
                // non-aggregated column it needs.
                if (group_by.Equals(string.Empty))
                {
                    _s += _COUNTER_MEASTIME_ALIAS;

                    if (use_private_data)
                    {
                        _s += ", instance";
                    }

                    if (use_session_id)
                    {
                        _s += ", session";
                    }
                }
                else
                {
                    _s += group_by;
                }
                return _s;
            }
        }
        private string ORDER_BY
        {
            get
            {
                // dt is always the first sort key, and a custom order only adds keys after it.
                string _s = "ORDER BY dt";
                if (! order_by.Equals(string.Empty))
                {
                    _s = _s + ", " + order_by;
                }
                return _s;
            }
        }
        /// <summary>
        /// Placeholders in order: temp-table setup, columns, counter table, joins, WHERE scope,
        /// GROUP BY, ORDER BY.
        /// </summary>
        private string _TSQL = @"{0} SELECT {1} FROM {2} {3} WHERE {4} {5} {6};";

        /// <summary>
        /// build the full SQL query command, exposed for testing and debugging purposes,
        /// calling Build() automatically executes the query
        /// </summary>
        public System.Data.DataTable Build()
        {
            string _sql = string.Format(_TSQL,
                SELECT_DEPENDENCY,
                DATA_COLUMNS,
                COUNTERS_TABLE,
                JOIN_ON,
                METRIC_SCOPE,
                GROUP_BY,
                ORDER_BY
            );

            // Logs the complete SQL text at the finest diagnostic level.
            options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.DiagnosticFinest, "StatConfig.Build(SQL) :: " + _sql);

            Intel.SUR.Common.DBQueryEngine _qe = new Intel.SUR.Common.DBQueryEngine();

            System.Data.DataTable _t = new System.Data.DataTable();

            try
            {
                _qe.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                _t = _qe.RetrieveTableData(_sql);
            }
            catch (Exception ex)
            {
                options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.Error, "Exception while running StatConfig.Build(): " + ex.Message + " (" + ex.ToString() + ")");
            }
            finally
            {
                // Runs on success and on failure.
                _qe.CloseDBConnection();
            }

            return _t;
        }

        /// <summary>
        /// method for sending data to a logfile
        /// </summary>
        /// <param name="table">table in memory</param>
        public void SendToFile(System.Data.DataTable table)
        {
            // Uninitialized or empty tables produce no output and open no connection.
            if (!table.IsInitialized || (table.Rows.Count <= 0))
                return;

            Intel.SUR.Common.DBQueryEngine _qe = new Intel.SUR.Common.DBQueryEngine();
            try
            {
                _qe.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                string _rowHeader;
                _qe.GetV8RowHeader(options.SystemGuid, out _rowHeader, '\u0001');

                Intel.SUR.Common.LogQueryResultsConfig _cfg = new Intel.SUR.Common.LogQueryResultsConfig();
                // The header from GetV8RowHeader becomes the prefix of the logged output.
                _cfg.Prefix = _rowHeader;
                _cfg.DirectoryPath = options.CollectorDataLocation;
                // The header passed to Initialize becomes the output file name prefix.
                _cfg.FilenamePrefix = V8Header;

                _qe.logDataTableResults(_cfg, table);
            }
            catch (Exception ex)
            {
                options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.Error, "Exception while running StatConfig.SendToFile: " + ex.ToString() + "; " + ex.Message.ToString());
            }
            finally
            {
                _qe.CloseDBConnection();
            }
           
        }
    }
}
