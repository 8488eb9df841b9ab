/*
 * Lists the states a session can be in, each with an explicit integer value.
 */
namespace BelleZo.Models
{
    public enum SessionState
    {
        /// <summary>
        /// StartingUp is -1, so the default value 0 of this enum is Ready, not StartingUp.
        /// </summary>
        StartingUp = -1,
        Ready = 0,
        Scanning = 1,
        Downloading = 2,
        Installing = 3,

        WaitingForReboot = 4,

        SelfUpdating = 5,

        Error = 6,
        AfterInstall = 7,
        Created = 8,
    }
}
