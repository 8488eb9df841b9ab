/*
 * Lists the possible outcomes of processing a session request, with fixed integer values.
 */
namespace BelleZo.Models
{
    public enum SessionRequestProcessingResult
    {
        NoResult = 0,
        ReadyToRun = 1,
        Skip = 2,
        Blocked = 3,
        ProcessingError = 4
    }
}
