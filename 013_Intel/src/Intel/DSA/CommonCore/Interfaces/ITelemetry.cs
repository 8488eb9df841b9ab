/*
 * Records telemetry: app install, uninstall and upgrade results tagged by installer type, update
 * download and install details, exceptions and info, and snapshots.
 */
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ITelemetry
    {
        void RecordAppInstall(
            string installResult,
            TelemetryInstallerType source);

        void RecordAppUninstall(
            string uninstallResult,
            TelemetryInstallerType source);

        void RecordAppUpgrade(
            string upgradeResult,
            string previousVersion,
            TelemetryInstallerType source);

        void RecordDownload(
            TelemetryUpdateDetails details);

        void RecordInstall(
            TelemetryUpdateDetails details);

        /// <summary>
        /// CallerMemberName fills in the calling member's name when the caller omits that argument;
        /// fromIntegrationBridge defaults to false.
        /// </summary>
        void RecordException(Exception ex, Type type, bool fromIntegrationBridge = false, [CallerMemberName] string callingMemberName = "");
        void RecordInfo(Exception ex, Type type, bool fromIntegrationBridge = false, [CallerMemberName] string callingMemberName = "");
        void RecordSnapshot(TelemetrySnapshot snapshot, bool secureDirectory);
        void SetOsId(string osId);
        bool GetOptIn();
        /// <summary>
        /// Gives its results through out parameters, a method name and a Type, worked out from the
        /// exception and the caller's type.
        /// </summary>
        void GetExceptionLocation(Exception exception, Type callerType, out string methodName, out Type type, [CallerMemberName] string callingMemberName = "");
    }
}
