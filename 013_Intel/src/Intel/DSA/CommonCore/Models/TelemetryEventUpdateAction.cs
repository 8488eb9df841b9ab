namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: the user action that started the download or install of an update.
    /// </summary>
    public enum TelemetryEventUpdateAction
    {
        None,
        ManualDownloadAndInstall
    }
}
