/*
 * Holds the names and .NET types of the mouse icon state table's columns. Each key is the alias
 * that IconState's query gives a result column, so changing a key changes the column names of the
 * returned DataTable.
 */
using System;
using System.Collections.Generic;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Columns of the mouse icon state table (<see cref="IconState.GetMouseIconStates"/>): name and type.
    /// </summary>
    public static class IconStateCols
    {
        public static readonly KeyValuePair<string, Type> MeasurementTime = new KeyValuePair<string, Type>("measurement_time", typeof(string));
        public static readonly KeyValuePair<string, Type> IconState = new KeyValuePair<string, Type>("icon_state", typeof(string));
        /// <summary>
        /// The query computes this as the julianday difference times 86400000, rounded and cast to
        /// INTEGER. A 1.5-second stay gives 1500.
        /// </summary>
        public static readonly KeyValuePair<string, Type> Duration = new KeyValuePair<string, Type>("duration_millisecs", typeof(long));
        /// <summary>
        /// The query fills the pid from the foreground counter's PRIVATE_DATA. When no foreground
        /// application precedes the icon change, the LEFT JOIN leaves it null.
        /// </summary>
        public static readonly KeyValuePair<string, Type> CurrentForegroundPid = new KeyValuePair<string, Type>("pid", typeof(string));
        public static readonly KeyValuePair<string, Type> CurrentForegroundAppName = new KeyValuePair<string, Type>("app_name", typeof(string));
        public static readonly KeyValuePair<string, Type> CurrentForegroundAppTs = new KeyValuePair<string, Type>("app_ts", typeof(string));
        public static readonly KeyValuePair<string, Type> NextForegroundPid = new KeyValuePair<string, Type>("next_pid", typeof(string));
        public static readonly KeyValuePair<string, Type> NextForegroundAppName = new KeyValuePair<string, Type>("next_app_name", typeof(string));
        public static readonly KeyValuePair<string, Type> NextForegroundAppTs = new KeyValuePair<string, Type>("next_app_ts", typeof(string));
        /// <summary>
        /// Holds 'AC' for a last AC/DC value of 1 and 'DC' for 0. It is null when no value precedes
        /// the icon change.
        /// </summary>
        public static readonly KeyValuePair<string, Type> AcdcStatus = new KeyValuePair<string, Type>("acdc_status", typeof(string));
        public static readonly KeyValuePair<string, Type> AppLaunch = new KeyValuePair<string, Type>("app_launch", typeof(bool));
    }
}
