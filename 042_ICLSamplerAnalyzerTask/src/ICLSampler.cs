/*
 * Builds a turbo-residency and temperature histogram for IA cores and the GT from sampler rows in
 * the collector's SQLite database, then hands the resulting table to the shared output writer.
 * Execute opens one DBQueryEngine connection and reads three hardware metrics: the IA turbo
 * threshold, the core limit and the GT turbo threshold. It passes them to GenerateSqliteQuery,
 * which interpolates them into one multi-statement script of temp tables and a final select. Once
 * the engine exists, it is closed in a finally block on every path, and any exception is logged
 * rather than rethrown.
 */
using System;
using System.Data;
using AnalyzerTask;
using Intel.SUR.Common;

namespace ICLSamplerAnalyzerTask
{
    /// <summary>
    /// Holds no state between calls; each Execute creates its own engine, and the temp tables the
    /// script builds live on that engine's connection.
    /// </summary>
    public static class ICLSampler
    {
        // File Names
        public const string IclSamplerOutputFilePrefix = "V8_1_ICL_SAMPLER_GENERIC";

        /// <summary>
        /// Generate the ICL Sampler Histogram Task
        /// </summary>
        public static void Execute(AnalyzerTaskExecutionOptions options, Version assemblyVersion, string id)
        {
            // Declared outside the try so the finally block can reach it; it stays null if
            // construction throws, which the null check there covers.
            DBQueryEngine dbQueryEngine = null;

            try
            {
                dbQueryEngine = new DBQueryEngine();
                bool status = dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // A failed open ends the task after a FATAL log, and the finally block still
                // closes the engine.
                if (!status)
                {
                    AnalyzerTaskBase.Log(SvcLogger.LogLevel.FATAL, SvcLogger.AtlErrorCodes.DB_CONN_FAILED, "Failed to open database file. ICL Sampler Histo was not generated.", assemblyVersion.ToString(), id, options.SystemGuid, options.Logger);
                    return;
                }

                // Get IA turbo frequency
                double iaTurboFrequency = dbQueryEngine.GetMetricValue("HW_META:::IA_ALL_CORE_TURBO_FREQ_MHZ::");
                // The IA threshold is compared in MHz against each core's unpacked frequency ratio
                // times 100, so a metric of 3600 counts a core as turbo when its ratio byte is 36
                // or more. A zero or negative value stops the task here instead of letting every
                // core pass the >= test.
                if (iaTurboFrequency <= 0)
                {
                    AnalyzerTaskBase.Log(SvcLogger.LogLevel.FATAL, SvcLogger.AtlErrorCodes.DB_CONN_FAILED, "Missing IA Turbo Frequency metric, couldn't generate ICL Sampler Histogram.", assemblyVersion.ToString(), id, options.SystemGuid, options.Logger);
                    return;
                }

                // Get number of cores
                double numberOfCores = dbQueryEngine.GetMetricValue("HW_META:::NUM_CORES::");
                // The core count caps which rows of the four-row core table (1 to 4) reach the IA
                // output through core_id <= numberOfCores. A value of 2 keeps only the one- and
                // two-core rows, and values above 4 add nothing because the table stops at 4.
                if (numberOfCores <= 0)
                {
                    AnalyzerTaskBase.Log(SvcLogger.LogLevel.FATAL, SvcLogger.AtlErrorCodes.DB_CONN_FAILED, "Missing Number of Cores metric, couldn't generate ICL Sampler Histogram.", assemblyVersion.ToString(), id, options.SystemGuid, options.Logger);
                    return;
                }

                // Get GT Turbo Frequency
                double gtTurboFrequency = dbQueryEngine.GetMetricValue("HW_META:::GT_MAX_TURBO_FREQ_MHZ::") - 200;

                // The GT threshold sits 200 MHz below the reported maximum, so a 1300 MHz maximum
                // counts GT samples at 1100 MHz or more as turbo. Below 200 the task only logs and
                // carries on. The query's where {gtTurboFrequency} >= 200 then removes every GT
                // input row, and because that branch groups by MetricType, an empty input yields
                // no GT line, so the output holds IA rows only.
                if (gtTurboFrequency < 200)
                {
                    AnalyzerTaskBase.Log(SvcLogger.LogLevel.FATAL, SvcLogger.AtlErrorCodes.DB_CONN_FAILED, "Missing GT Turbo Frequency metric, only generating IA Values.", assemblyVersion.ToString(), id, options.SystemGuid, options.Logger);
                }

                // Generate the query 
                string generatedSqliteQuery = GenerateSqliteQuery(iaTurboFrequency, gtTurboFrequency, numberOfCores);

                // Execute the query 
                DataTable outputTable = dbQueryEngine.RetrieveTableData(generatedSqliteQuery);
                // Passes the result table, the identity values and the engine to the shared writer
                // under the V8_1_ICL_SAMPLER_GENERIC prefix, with the collector data location as
                // the destination.
                AnalyzerTaskBase.GenerateATLOutput(
                    outputTable,
                    assemblyVersion.ToString(),
                    id,
                    options.SystemGuid,
                    options.Logger,
                    dbQueryEngine,
                    IclSamplerOutputFilePrefix,
                    options.CollectorDataLocation);
            }
            catch (Exception ex)
            {
                // Any exception from the queries or the writer is logged as TASK_EXEC_FAILED with
                // its full text and swallowed, so the caller carries on normally.
                AnalyzerTaskBase.Log(SvcLogger.LogLevel.FATAL,
                    SvcLogger.AtlErrorCodes.TASK_EXEC_FAILED,
                    ex.ToString(),
                    assemblyVersion.ToString(), id, options.SystemGuid, options.Logger);
            }
            finally
            {
                // Also runs after the early returns, so the connection is released whether the
                // task finished, stopped on a missing metric or threw.
                if (dbQueryEngine != null)
                {
                    dbQueryEngine.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// Generate the SqliteQuery.
        /// </summary>
        private static string GenerateSqliteQuery(double iaTurboFrequency, double gtTurboFrequency, double numberOfCores)
        {
            // The script runs in order, each step reading tables built earlier. icl_sts_freq_temp
            // pivots the frequency and temperature masks into one row per measurement_time and
            // private_data, and its HAVING drops samples whose frequency mask is NULL. NrsTemp
            // counts active-core input rows. icl_ia_turbo_vals_temp unpacks core n as (mask >>
            // 8*(n-1)) & 0xFF, with frequency times 100, and keeps cores at or above the IA
            // threshold. Per sample it stores how many cores were at turbo and the hottest of
            // them. icl_ia_active_cores_temp counts samples per number of nonzero-frequency cores.
            string query = $@"
            -- CREATE TEMP TABLE TO GET THE IA FREQ AND TEMP VALUES FROM DCA DB
            drop table if exists icl_sts_freq_temp;
            CREATE TEMP TABLE icl_sts_freq_temp as
	            SELECT 
	            measurement_time,
	            private_data,
	            max(case when INPUT_DESCRIPTION='ICL:STS::IA_FREQ_RATIO_PER_CORE_MASK::' then value end) as ia_frequency_per_core_mask,
	            max(case when INPUT_DESCRIPTION='ICL:STS::IA_TEMPERATURE_PER_CORE_MASK::' then value end) as ia_temperature_per_core_mask
	            FROM INPUTS I
	            INNER JOIN COUNTERS_ULL_TIME_DATA U on I.ID_INPUT=U.ID_INPUT and I.SESSION_ID=U.SESSION_ID
	            INNER JOIN INPUT_LIBRARIES L on I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID
	            where I.INPUT_DESCRIPTION IN ('ICL:STS::IA_FREQ_RATIO_PER_CORE_MASK::','ICL:STS::IA_TEMPERATURE_PER_CORE_MASK::' ) and L.NAME='QNR_SAMPLER'
	            group by measurement_time,private_data 
	            having ia_frequency_per_core_mask >= 0;

            -- CREATE TEMP TABLE TO GET THE CORE NUMBERS (1,2,3,4) AS HARD CODED VALUES
            CREATE TEMP table if not exists NumCoresTempTable AS
	            Select 1 as core_id UNION ALL
	            select 2 as core_id UNION ALL
	            select 3 as core_id UNION ALL
	            select 4 as core_id;

            -- CREATE TEMP TABLE TO GET NRS (NUMBER OF ACTIVE IA CORES)
            drop table if exists NrsTemp;
            CREATE TEMP TABLE NrsTemp AS
	            SELECT count(*) as nrs FROM INPUTS I
	            INNER JOIN COUNTERS_ULL_TIME_DATA U on I.ID_INPUT=U.ID_INPUT and I.SESSION_ID=U.SESSION_ID
	            INNER JOIN INPUT_LIBRARIES L on I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID
	            where I.INPUT_DESCRIPTION IN ('ICL:STS::IA_NUM_CORES_ACTIVE::') and L.NAME='QNR_SAMPLER';
	
            --CREATE TEMP TABLE FOR IA TURBO VALUES
            drop table if exists icl_ia_turbo_vals_temp;
            CREATE TEMP TABLE icl_ia_turbo_vals_temp AS
	            --GET THE NUMBER OF ACTIVE CORES, NUMBER OF TURBO CORES, AND MAX CORE TEMP 
	            SELECT measurement_time, 
	            private_data,
	            count(ia_core_freq) as NumTurboCores,
	            max(ia_core_temp) as max_core_temp
	            FROM

		            (
			            -- GET VALUES FOR CORE 1
			            SELECT 
			            measurement_time,
			            private_data,
			            1 as core_id,
			            (ia_frequency_per_core_mask & 0xFF) * 100 as ia_core_freq,
			            (ia_temperature_per_core_mask & 0xFF) as ia_core_temp
			            from icl_sts_freq_temp
			            where ia_core_freq >= {iaTurboFrequency}

			            UNION ALL
			
			            -- GET VALUES FOR CORE 2
			            SELECT 
			            measurement_time,
			            private_data,
			            2 as core_id,
			            ((ia_frequency_per_core_mask >> 8) & 0xFF) * 100 as ia_core_freq,
			            ((ia_temperature_per_core_mask >> 8) & 0xFF) as ia_core_temp
			            from icl_sts_freq_temp
			            where ia_core_freq >= {iaTurboFrequency}

			            UNION ALL

			            -- GET VALUES FOR CORE 3
			            SELECT 
			            measurement_time,
			            private_data,
			            3 as core_id,
			            ((ia_frequency_per_core_mask >> 16) & 0xFF) * 100 as ia_core_freq,
			            ((ia_temperature_per_core_mask >> 16) & 0xFF) as ia_core_temp
			            from icl_sts_freq_temp
			            where ia_core_freq >= {iaTurboFrequency} 
			
			            UNION ALL

			            -- GET VALUES FOR CORE 4
			            SELECT 
			            measurement_time,
			            private_data,
			            4 as core_id,
			            ((ia_frequency_per_core_mask >> 24) & 0xFF) * 100 as ia_core_freq,
			            ((ia_temperature_per_core_mask >> 24) & 0xFF) as ia_core_temp
			            from icl_sts_freq_temp
			            where ia_core_freq >= {iaTurboFrequency}
		            )
	            group by measurement_time,private_data
	            having sum(case when ia_core_freq >= 0 then 1 else 0 end) > 0;
	
            --CREATE TEMP TABLE FOR IA ACTIVE CORES
            drop table if exists icl_ia_active_cores_temp;
            CREATE TEMP TABLE icl_ia_active_cores_temp AS
	            SELECT 
	            NumActiveCores, 
	            Count(NumActiveCores) AS NumActiveCoreSampleCount
	            FROM 
	            (
		            --GET THE NUMBER OF ACTIVE CORES, NUMBER OF TURBO CORES, AND MAX CORE TEMP 
		            SELECT measurement_time, 
		            private_data,
		            sum(case when ia_core_freq > 0 then 1 else 0 end) as NumActiveCores
		            FROM
			            (
				            -- GET VALUES FOR CORE 1
				            SELECT 
				            measurement_time,
				            private_data,
				            1 as core_id,
				            (ia_frequency_per_core_mask & 0xFF) * 100 as ia_core_freq
				            from icl_sts_freq_temp
				            where ia_core_freq >0

				            UNION ALL
				
				            -- GET VALUES FOR CORE 2
				            SELECT 
				            measurement_time,
				            private_data,
				            2 as core_id,
				            ((ia_frequency_per_core_mask >> 8) & 0xFF) * 100 as ia_core_freq
				            from icl_sts_freq_temp
				            where ia_core_freq > 0

				            UNION ALL

				            -- GET VALUES FOR CORE 3
				            SELECT 
				            measurement_time,
				            private_data,
				            3 as core_id,
				            ((ia_frequency_per_core_mask >> 16) & 0xFF) * 100 as ia_core_freq
				            from icl_sts_freq_temp
				            where ia_core_freq > 0 
				
				            UNION ALL

				            -- GET VALUES FOR CORE 4
				            SELECT 
				            measurement_time,
				            private_data,
				            4 as core_id,
				            ((ia_frequency_per_core_mask >> 24) & 0xFF) * 100 as ia_core_freq
				            from icl_sts_freq_temp
				            where ia_core_freq > 0
			            )
		            group by measurement_time,private_data
		            having sum(case when ia_core_freq >= 0 then 1 else 0 end) > 0
	            )GROUP BY NumActiveCores;
	
            -- GENERATE RESULT TABLE 
            SELECT nrs, 
            MetricType,
            NumCores,
            NumActiveCoreSampleCount,
            NumTurboCoreSampleCount,
            Turbo_temp_below_30_sample_count,
            Turbo_temp_30_to_40_sample_count,
            Turbo_temp_40_to_50_sample_count,
            turbo_temp_50_to_60_sample_count,
            turbo_temp_60_to_70_sample_count,
            turbo_temp_70_to_80_sample_count,
            turbo_temp_80_to_90_sample_count,
            turbo_temp_90_to_100_sample_count,
            turbo_temp_100_to_110_sample_count,
            turbo_temp_above_110_sample_count
            FROM
	            (
		            --GET THE IA VALUES PER CORE
		            SELECT
		            'IA' as MetricType,
                    core_id as NumCores,
                    NumActiveCoreSampleCount,
                    sum(case when core_id = NumTurboCores then 1 else 0 end) as NumTurboCoreSampleCount,
                    sum(case when core_id = NumTurboCores and max_core_temp < 30 then 1 else 0 end) as turbo_temp_below_30_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 30 and max_core_temp < 40 then 1 else 0 end) as turbo_temp_30_to_40_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 40 and max_core_temp < 50 then 1 else 0 end) as turbo_temp_40_to_50_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 50 and max_core_temp < 60 then 1 else 0 end) as turbo_temp_50_to_60_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 60 and max_core_temp < 70 then 1 else 0 end) as turbo_temp_60_to_70_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 70 and max_core_temp < 80 then 1 else 0 end) as turbo_temp_70_to_80_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 80 and max_core_temp < 90 then 1 else 0 end) as turbo_temp_80_to_90_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 90 and max_core_temp < 100 then 1 else 0 end) as turbo_temp_90_to_100_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 100 and max_core_temp < 110 then 1 else 0 end) as turbo_temp_100_to_110_sample_count,
                    sum(case when core_id = NumTurboCores and max_core_temp >= 110 then 1 else 0 end) as turbo_temp_above_110_sample_count
                    FROM NumCoresTempTable i

                    LEFT JOIN icl_ia_turbo_vals_temp ON i.core_id = icl_ia_turbo_vals_temp.NumTurboCores
                    INNER JOIN icl_ia_active_cores_temp ON i.core_id = icl_ia_active_cores_temp.NumActiveCores
                    where core_id <= {numberOfCores}
                    group by core_id

                    UNION ALL

                    --GET THE GT VALUES PER CORE
                    SELECT 'GT' as MetricType,
                    0 as NumCores,
                    sum(case when gt_frequency > 0 then 1 else 0 end) as NumActiveCoreSampleCount,
                    sum(case when gt_frequency >= {gtTurboFrequency} then 1 else 0 end) as NumTurboCoreSampleCount,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature < 30 then 1 else 0 end) as turbo_temp_below_30_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 30 and gt_temperature < 40 then 1 else 0 end) as turbo_temp_30_to_40_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 40 and gt_temperature < 50 then 1 else 0 end) as turbo_temp_40_to_50_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 50 and gt_temperature < 60 then 1 else 0 end) as turbo_temp_50_to_60_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 60 and gt_temperature < 70 then 1 else 0 end) as turbo_temp_60_to_70_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 70 and gt_temperature < 80 then 1 else 0 end) as turbo_temp_70_to_80_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 80 and gt_temperature < 90 then 1 else 0 end) as turbo_temp_80_to_90_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 90 and gt_temperature < 100 then 1 else 0 end) as turbo_temp_90_to_100_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 100 and gt_temperature < 110 then 1 else 0 end) as turbo_temp_100_to_110_sample_count,
                    sum(case when gt_frequency >= {gtTurboFrequency} and gt_temperature >= 110 then 1 else 0 end) as turbo_temp_above_110_sample_count

                    FROM
                    (
                        --GET THE MAXIMUM GT FREQ AND GT TEMP
                        SELECT
                        measurement_time,
                        private_data,
                        max(case when INPUT_DESCRIPTION = 'ICL:STS::GT_FREQ:MHZ:' then value else 0 end) as gt_frequency,
                        max(case when INPUT_DESCRIPTION = 'ICL:STS::GT_TEMPERATURE:CENTIGRADE:' then value else 0 end) as gt_temperature

                        FROM INPUTS I
                        INNER JOIN COUNTERS_ULL_TIME_DATA U on I.ID_INPUT = U.ID_INPUT and I.SESSION_ID = U.SESSION_ID
                        where I.INPUT_DESCRIPTION IN('ICL:STS::GT_TEMPERATURE:CENTIGRADE:', 'ICL:STS::GT_FREQ:MHZ:')
                        group by measurement_time, private_data having count(*) > 0
                    )
                    where {gtTurboFrequency} >= 200
                    group by MetricType
                ) results
                cross join
                NrsTemp
                where nrs > 0";

            // The script's last statement is the result. It has one IA row per core count from 1
            // to 4 that is within numberOfCores and that some sample had as its active-core count.
            // Each row gives that sample count, the samples with exactly that many turbo cores,
            // and those samples split by hottest turbo core into 10-degree bins. A sample with two
            // turbo cores peaking at 67 adds one to row 2's turbo count and its 60-to-70 bin. The
            // GT row, NumCores 0, bins by peak GT frequency and temperature. The NrsTemp cross
            // join repeats nrs on each row and returns nothing when nrs is 0.
            return query;
        }
    }
}
