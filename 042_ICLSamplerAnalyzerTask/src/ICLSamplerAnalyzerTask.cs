/*
 * Registers the task under its ID. When run, it writes the raw sampler time series first and the
 * histogram second inside one try, so an exception from the first step skips the second and is
 * logged as FATAL.
 */
using System;
using System.Collections.Generic;
using AnalyzerTask;
using Intel.SUR.Common;

namespace ICLSamplerAnalyzerTask
{
    public class ICLSamplerAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "ICLSamplerAnalyzerTask";

        public ICLSamplerAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                // generate the ICL Sampler and TS Files
                ICLSamplerTS.Execute(options);

                // Returns normally even on its own failures, since it logs them itself.
                ICLSampler.Execute(options, AssemblyVersion, Id);
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.FATAL,
                    SvcLogger.AtlErrorCodes.TASK_EXEC_FAILED,
                    ex.ToString(), ID);
            }
        }
    }
}
