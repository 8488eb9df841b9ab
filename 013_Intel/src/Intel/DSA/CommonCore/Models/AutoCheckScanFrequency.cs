namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// How often the DSA checks for updates on its own.
    /// </summary>
    public enum AutoCheckScanFrequency
    {
        Never = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3
    }
}
