namespace BelleZo.Models
{
    public enum SessionState
    {
        StartingUp = -1,
        Ready = 0,
        Scanning = 1,

        WaitingForReboot = 4,

        SelfUpdating = 5,

        Error = 6,
    }
}
