/*
 * Exports sampler time-series rows from the collector database, but only after checking the
 * sampler config file. Execute reads key=value lines from sur_sampler_config.txt under the
 * collector's x64 folder. It stops with a logged error unless max_samples is present and equal to
 * "0". It then opens the IDC database through DBQueryEngine and builds a pivot query that turns
 * each QNR_SAMPLER sample into one row of named columns. That query goes to LogQueryResults with a
 * row prefix built from the system GUID and an output location, and failures are logged rather
 * than thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Intel.SUR.Common;
using AnalyzerTask;
using System.Linq;

namespace SamplerTimeSeriesAnalyzerTask
{
    // This is the main class containing the main function that will be called when
    // the user wants to execute this task.
    public class SamplerTimeSeriesAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Passed to the base constructor and used again as the source tag in LogAtlMessage when
        /// the export fails.
        /// </summary>
        private const string ID = "SamplerTimeSeriesAnalyzerTask";
        /// <summary>
        /// Joined under CollectorInstallLocation\x64 to find the file that gates the export.
        /// </summary>
        private const string configFileName = "sur_sampler_config.txt";
        /// <summary>
        /// Given to LogQueryResults as FilenamePrefix for the output written under
        /// CollectorDataLocation.
        /// </summary>
        private string SamplerAtlFilePrefix = "V8_1_TS_SAMPLER";

        /// <summary>
        /// Forwards the fixed ID, the dependencies and paramString to AnalyzerTaskBase; the class
        /// adds no state of its own.
        /// </summary>
        public SamplerTimeSeriesAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Returns nothing, so callers cannot see whether rows were exported or the task stopped
        /// early; each outcome is visible only in the logs.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Starts empty so the later empty check catches a line such as "max_samples=" that has
            // the key but no value.
            string MaxSamples = string.Empty;
            // For an install location of C:\Collector the two Combine calls give
            // C:\Collector\x64\sur_sampler_config.txt.
            string configFileLocation = System.IO.Path.Combine(options.CollectorInstallLocation, "x64");
            configFileLocation = System.IO.Path.Combine(configFileLocation, configFileName);
            // Read Config file to see if Max_Samples is set.
            if (File.Exists(configFileLocation))
            {
                // Any read or parse exception is logged as Critical and ends the task before the
                // database is touched.
                try
                {
                    // Read all the lines in the file into an array. Split each line around the equals sign (removing the equals sign as we go)
                    // Populate a dictionary with the key before the equals (trimmed) and the value after the equals (trimmed), for each line that has an equals sign.
                    // Use InvariantCultureIgnoreCase so that when we query the dictionary we don't need to worry about capitalization.
                    string[][] parsedLines = File.ReadAllLines(configFileLocation).Select(l => l.Split(new char[] { '=' })).Where(s => s.Length >= 2).ToArray();
                    // Lines with no '=' are dropped, and keys that differ only in case share one
                    // group whose last line wins. For example, "Max_Samples = 5" followed by
                    // "max_samples=0" yields "0". Only the text between the first and second '='
                    // is kept, so "a=b=c" stores "b".
                    Dictionary<string, string> parsedConfig = parsedLines.GroupBy(s => s[0].Trim(), StringComparer.InvariantCultureIgnoreCase).ToDictionary(g => g.Key, g => g.Last()[1].Trim(), StringComparer.InvariantCultureIgnoreCase);

                    // Look in dictionary with our MAX_SAMPLES key for max samples
                    if (!parsedConfig.TryGetValue("max_samples", out MaxSamples))
                    {
                        // A missing key is treated as a configuration error, and the task returns
                        // without opening the database.
                        options.Logger.Log(SvcLogger.LogLevel.Error, "SamplerTimeSeriesAnalyzerTask: " + "max_samples" + " does not exist in the sur_sampler_config.txt file.  ");
                        return;
                    }
                }
                catch (Exception e)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Critical, "Exception while running SamplerTimeSeriesAnalyzerTask:  Problem reading config file.   " + e.ToString());
                    return;
                }
            }
            else
            {
                options.Logger.Log(SvcLogger.LogLevel.Error, "SamplerTimeSeriesAnalyzerTask: The sur_sampler_config.txt file cannot be found.  ");
                return;
            }
            // These are exact string comparisons on the trimmed value, so only the literal "0"
            // continues; values such as "00" or "5" take the final branch.
            if (MaxSamples == String.Empty)
            {
                options.Logger.Log(SvcLogger.LogLevel.Error, "SamplerTimeSeriesAnalyzerTask: max_samples has no value in the sur_sampler_config.txt file.  ");
                return;
            }
            else if (MaxSamples == "0")
            {
                // Although logged at Error level, this branch does not return; it is the only path
                // that reaches the database export.
                options.Logger.Log(SvcLogger.LogLevel.Error, "SamplerTimeSeriesAnalyzerTask: max_samples = 0 in the sur_sampler_config.txt file.  ");
            }
            else
            {
                // Any non-empty value other than "0" ends the task here.
                options.Logger.Log(SvcLogger.LogLevel.Error, "SamplerTimeSeriesAnalyzerTask: max_samples is not equal to zero in the sur_sampler_config.txt file.  ");
                return;
            }

            // Call query results from existing IDC
            DBQueryEngine SamplerDb = null;
            // Done reading from config.

            try
            {
                // Prep for atl writing.
                SamplerDb = new DBQueryEngine();

                // Load Database.
                SamplerDb.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // Get the Sampler Query Engine ready.
                string SQL_query_statement = $@"select strftime('%Y-%m-%d %H:%M:%S', measurement_time),
                                        private_data,
                                        max(case when i.input_description='IA_FREQ' then u.value else -1 end) as IA_FREQ_MHz,
	                                    max(case when i.input_description='GT_FREQ' then u.value else -1 end) as GT_FREQ_MHz,
	                                    max(case when i.input_description='RING_FREQ' then u.value else -1 end) as RING_FREQ_MHz,
	                                    max(case when i.input_description='IA_OS_REQUEST_FREQ' then u.value else -1 end) as         IA_OS_REQUEST_FREQ_MHz,
	                                    max(case when i.input_description='GT_OS_REQUEST_FREQ' then u.value else -1 end) as GT_OS_REQUEST_FREQ_MHz,
	                                    max(case when i.input_description='RING_OS_REQUEST_FREQ' then u.value else -1 end) as RING_OS_REQUEST_FREQ_MHz,
	                                    max(case when i.input_description='IA_C0_CORES_COUNT' then u.value else -1 end) as IA_C0_CORES_COUNT,
	                                    max(case when i.input_description='IA_C3_CORES_COUNT' then u.value else -1 end) as IA_C3_CORES_COUNT,
	                                    max(case when i.input_description='IA_C6_CORES_COUNT' then u.value else -1 end) as IA_C6_CORES_COUNT,
	                                    max(case when i.input_description='GT_C0_SLICES' then u.value else -1 end) as GT_C0_SLICES,
	                                    max(case when i.input_description='GT_C6_SLICES' then u.value else -1 end) as GT_C6_SLICES,
	                                    max(case when i.input_description='IA_VOLTAGE_MICRO_VOLTS' then u.value else -1 end) as IA_VOLTAGE_MICRO_VOLTS,
	                                    max(case when i.input_description='GT_VOLTAGE_MICRO_VOLTS' then u.value else -1 end) as GT_VOLTAGE_MICRO_VOLTS,
	                                    max(case when i.input_description='IA_TEMP_CORE_0' then u.value else -1 end) as IA_TEMP_CORE_0,
	                                    max(case when i.input_description='IA_TEMP_CORE_1' then u.value else -1 end) as IA_TEMP_CORE_1,
	                                    max(case when i.input_description='IA_TEMP_CORE_2' then u.value else -1 end)as IA_TEMP_CORE_2,
	                                    max(case when i.input_description='IA_TEMP_CORE_3' then u.value else -1 end) as IA_TEMP_CORE_3,
	                                    max(case when i.input_description='IA_TEMP_CORE_4' then u.value else -1 end) as IA_TEMP_CORE_4,
	                                    max(case when i.input_description='IA_TEMP_CORE_5' then u.value else -1 end) as IA_TEMP_CORE_5,
	                                    max(case when i.input_description='IA_TEMP_CORE_6' then u.value else -1 end) as IA_TEMP_CORE_6,
	                                    max(case when i.input_description='IA_TEMP_CORE_7' then u.value else -1 end) as IA_TEMP_CORE_7,
	                                    max(case when i.input_description='GT_SLICES_TEMP' then u.value else -1 end) as GT_SLICES_TEMP,
	                                    max(case when i.input_description='IA_CLIPPING_CAUSE' then u.value else -1 end) as IA_CLIPPING_CAUSE,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_0' then u.value else -1 end) as ICCP_REQUEST_CORE_0,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_1' then u.value else -1 end) as ICCP_REQUEST_CORE_1,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_2' then u.value else -1 end) as ICCP_REQUEST_CORE_2,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_3' then u.value else -1 end) as ICCP_REQUEST_CORE_3,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_4' then u.value else -1 end) as ICCP_REQUEST_CORE_4,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_5' then u.value else -1 end) as ICCP_REQUEST_CORE_5,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_6' then u.value else -1 end) as ICCP_REQUEST_CORE_6,
	                                    max(case when i.input_description='ICCP_REQUEST_CORE_7' then u.value else -1 end) as ICCP_REQUEST_CORE_7,
	                                    max(case when i.input_description='ICCP_REQUEST_GT' then u.value else -1 end) as ICCP_REQUEST_GT,
	                                    max(case when i.input_description='PKG_CSTATE' then u.value else -1 end) as PKG_CSTATE
	   
	                                    from inputs i inner join INPUT_LIBRARIES l 
												  inner join counters_ull_time_data u on i.id_input=u.id_input and i.session_id=u.session_id
                                    and i.id_input_library=l.id_input_library where l.name='QNR_SAMPLER' and measurement_time is not null 
                                        and u.private_data > 0
                                    group by measurement_time,private_data";

                // The query above groups rows by measurement_time and private_data. Each column is
                // the max of the values whose input_description matches its name, with -1 for
                // non-matching rows, so an input with no reading in a group reads -1. Rows come
                // only from the QNR_SAMPLER library, with a non-null time and private_data above
                // 0, and the time is formatted to whole seconds.
                LogQueryResultsConfig SamplerDbConfig = new LogQueryResultsConfig();

                // Figure out the ATL Header.
                string prefix = null;
                // Builds the row prefix from the system GUID into the out variable, which must be
                // filled before it is copied into the config below.
                SamplerDb.GetV8RowHeader(options.SystemGuid, out prefix, (char)1);

                // Set the query engine to get our information.
                SamplerDbConfig.Query = SQL_query_statement;
                // Prefix, output directory and file name prefix travel with the query so
                // LogQueryResults knows how to tag and where to place the results.
                SamplerDbConfig.Prefix = prefix;
                SamplerDbConfig.DirectoryPath = options.CollectorDataLocation;
                SamplerDbConfig.FilenamePrefix = SamplerAtlFilePrefix;
                // Runs against the connection opened by InitDBConnection, so it has to come after
                // that call.
                SamplerDb.LogQueryResults(SamplerDbConfig);
            }
            catch (Exception e)
            {
                // An exception from any step is reported twice: as an ATL message tagged
                // Internal_Error with the task ID, and in the service log. It is not rethrown, so
                // Execute still returns normally.
                LogAtlMessage(SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.Internal_Error, "Exception while running Sampler analyzer task: " + e.ToString(), ID);
                options.Logger.Log(SvcLogger.LogLevel.Critical, "Exception while running Sampler_TS Analyzer Task " + e.ToString());
            }
            finally
            {
                // SamplerDb is null only if the DBQueryEngine constructor threw. Otherwise the
                // connection is closed even when initialization or the export failed.
                if (SamplerDb != null)
                    SamplerDb.CloseDBConnection();
            }
        }
    }
}
