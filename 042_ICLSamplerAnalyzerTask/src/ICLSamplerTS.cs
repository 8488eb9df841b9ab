/*
 * Exports raw per-sample sampler readings as a time-series file, but only when the collector's
 * config file turns the export on. Execute first reads sur_sampler_config.txt, and it returns
 * after a log entry if the file or the ICL_RAWDATA_LOG key is missing or the value does not match.
 * When enabled, it opens a DBQueryEngine and fetches a row header for the system. The engine then
 * runs a pivot query and writes the rows to the collector data location under the
 * V8_1_ICL_SAMPLER_TS prefix. Database and write failures are thrown to the caller once the
 * finally block has closed the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyzerTask;
using Intel.SUR.Common;

namespace ICLSamplerAnalyzerTask
{
    public static class ICLSamplerTS
    {
        public const string ID = "ICLSamplerTS";
        private const string FilePrefix = "V8_1_ICL_SAMPLER_TS";
        private const string ConfigFileName = "sur_sampler_config.txt";

        public static void Execute(AnalyzerTaskExecutionOptions options)
        {
            const string mainKey = "ICL_RAWDATA_LOG";
            const string ifExistValue = "yes";
            string dataAcquisitionValue = string.Empty;

            #region Read file to determine if this task should execute
            // The file is looked up in the x64 subfolder of the collector install location; if it
            // is missing, the else branch logs a warning and the task does nothing.
            string configFile = Path.Combine(
                    options.CollectorInstallLocation,
                    "x64",
                    ConfigFileName);

            if (File.Exists(configFile))
            {
                try
                {
                    // Each line is split on '=' and keyed by its trimmed first part, ignoring key
                    // case; only the first two parts are used, so "A=b=c" maps A to b. A line
                    // without '=', blank lines included, makes s[1] throw, and a repeated key
                    // makes ToDictionary throw. Either one lands in the catch below, which logs
                    // FATAL and skips the task.
                    Dictionary<string, string> keyValuePairs = File.ReadAllLines(configFile)
                            .Select(str => str.Split('='))
                            .ToDictionary(s => s[0].Trim(),
                                s => s[1].Trim(), StringComparer.InvariantCultureIgnoreCase);

                    if (!keyValuePairs.TryGetValue(mainKey, out dataAcquisitionValue))
                    {
                        options.Logger.Log(SvcLogger.LogLevel.WARNING,
                            $"{ID}: {mainKey} does not exist in the {ConfigFileName} file. Do not run task.");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    options.Logger.Log(SvcLogger.LogLevel.FATAL,
                        $"{ID}: Problem reading config file {ConfigFileName}. " + ex.ToString());
                    return;
                }
            }
            else
            {
                options.Logger.Log(SvcLogger.LogLevel.WARNING,
                    $"{ID}: {ConfigFileName} file cannot be found.");
                return;
            }

            // The value match is ordinal and case-sensitive, unlike the key lookup, so "yes"
            // enables the task while "Yes" or "no" only logs a warning.
            if (string.IsNullOrWhiteSpace(dataAcquisitionValue) ||
                !dataAcquisitionValue.Equals(ifExistValue))
            {
                options.Logger.Log(SvcLogger.LogLevel.WARNING,
                    $"{ID}: {mainKey} does not match enabling value in the {ConfigFileName} file. Do not run task");
                return;
            }
            #endregion

            var analyzerHelper = AnalyzerHelper.Instance;
            DBQueryEngine dbQueryEngine = null;

            try
            {
                dbQueryEngine = new DBQueryEngine();

                // Initialize database connection
                bool status = dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                if (!status)
                {
                    // Failures from here on throw rather than log, so they reach the caller's
                    // catch after the finally block closes the engine.
                    throw new Exception($"Failed to open database file. ID:{ID}");
                }

                // query statement
                string queryStr = @"select 
                        strftime('%Y-%m-%d %H:%M:%S',measurement_time) as ts,
                        private_data as id,
                        max(case when INPUT_DESCRIPTION='ICL:STS::IA_FREQ_RATIO_PER_CORE_MASK::' then value else -1 end) as IA_FREQ_RATIO_PER_CORE_MASK,
                        max(case when INPUT_DESCRIPTION='ICL:STS::IA_TEMPERATURE_PER_CORE_MASK::' then value else -1 end) as IA_TEMPERATURE_PER_CORE_MASK,
                        max(case when INPUT_DESCRIPTION='ICL:STS::IA_CORE_CSTATES::' then value else -1 end) as IA_CORE_CSTATES,
                        max(case when INPUT_DESCRIPTION='ICL:STS::RING_FREQ:MHZ:' then value else -1 end) as RING_FREQ_MHZ,
                        max(case when INPUT_DESCRIPTION='ICL:STS::GT_CORE_CSTATES::' then value else -1 end) as GT_CORE_CSTATES,
                        max(case when INPUT_DESCRIPTION='ICL:STS::ICCP_STATES::' then value else -1 end) as ICCP_STATES,
                        max(case when INPUT_DESCRIPTION='ICL:STS::GT_FREQ:MHZ:' then value else -1 end) as GT_FREQUENCY_MHZ,
                        max(case when INPUT_DESCRIPTION='ICL:STS::IA_VOLTAGE_PER_CORE_MASK::'  then value else -1 end) as IA_core_voltage_mask,
                        max(case when INPUT_DESCRIPTION='ICL:STS::PACKAGE_CSTATES::' then value else -1 end) as PACKAGE_CSTATES,
                        max(case when INPUT_DESCRIPTION='ICL:STS::GT_TEMPERATURE:CENTIGRADE:' then value else -1 end) as GT_TEMPERATURE 
                        from INPUTS I INNER JOIN COUNTERS_ULL_TIME_DATA U on I.ID_INPUT=U.ID_INPUT and I.SESSION_ID=U.SESSION_ID 
                        INNER JOIN INPUT_LIBRARIES L on I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID 
                        where I.INPUT_DESCRIPTION IN ('ICL:STS::IA_FREQ_RATIO_PER_CORE_MASK::','ICL:STS::IA_TEMPERATURE_PER_CORE_MASK::',
                            'ICL:STS::IA_CORE_CSTATES::','ICL:STS::RING_FREQ:MHZ:','ICL:STS::GT_CORE_CSTATES::','ICL:STS::ICCP_STATES::',
                            'ICL:STS::GT_FREQ:MHZ:','ICL:STS::IA_VOLTAGE_PER_CORE_MASK::','ICL:STS::PACKAGE_CSTATES::',
                            'ICL:STS::GT_TEMPERATURE:CENTIGRADE:'
                        ) 
                        and (private_data >=1 and private_data <=5) and L.NAME='QNR_SAMPLER' and measurement_time IS NOT NULL
                        group by U.measurement_time,U.private_data";

                LogQueryResultsConfig config = new LogQueryResultsConfig();
                string rowHeader;
                dbQueryEngine.GetV8RowHeader(options.SystemGuid, out rowHeader);

                // The header fetched through the out parameter becomes the prefix on the written
                // rows.
                config.Prefix = rowHeader;
                config.DirectoryPath = options.CollectorDataLocation;
                config.FilenamePrefix = FilePrefix;
                // The query pivots ten sampler inputs into one row per timestamp and private_data,
                // limited to private_data 1 through 5, the QNR_SAMPLER library and non-null times.
                // An input absent from a sample reads as -1 through the else branch, and
                // timestamps are formatted as year-month-day hour:minute:second text.
                config.Query = queryStr;
                status = dbQueryEngine.LogQueryResults(config);

                if (!status)
                {
                    throw new Exception($"Error in processing query results. ID: {ID}");
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller, and the finally block still closes the connection before
                // the exception leaves.
                throw ex;
            }
            finally
            {
                if (dbQueryEngine != null)
                    dbQueryEngine.CloseDBConnection();
            }
        }
    }
}
