/*
 * Installer types for telemetry; value 1 is unassigned.
 */
namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public enum TelemetryInstallerType
    {
        InitialInstaller = 0,
        Uninstaller = 2
    }
}
