/*
 * Defines two summary durations, Daily and Hourly.
 */
namespace AnalyzerTask
{
    public enum SummaryDuration
    {
        Daily,
        Hourly
    }
}
