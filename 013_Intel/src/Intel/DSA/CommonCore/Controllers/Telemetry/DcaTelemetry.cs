using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// The telemetry file of the running DSA program, in the DSA log directory.
    /// </summary>
    public class DcaTelemetry : FileSystemTelemetry
    {
        public DcaTelemetry() : base(CreateTelemetryFolder(), Common.DsaVersionString)
        {
        }

        private static string CreateTelemetryFolder()
        {
            var folder = new SettingsReadController().GetDsaLogDirectory();
            new FileHelper().CreateSafeDirectory(folder);
            return folder;
        }
    }
}
