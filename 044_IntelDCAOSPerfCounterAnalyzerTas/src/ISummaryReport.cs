/*
 * Defines a contract that returns a summary report's headers and body as separate strings.
 */
namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public interface ISummaryReport
    {
        string ReportHeaders();
        string Report();
    }
}
