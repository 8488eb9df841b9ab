/*
 * Fetches the install details for a download record from a service, checks the downloaded file on
 * disk, and launches its installer, returning the started process id or -1. Start opens a
 * DsaClient, asks it for the InstallDetail, and takes the download directory from that detail or
 * from the settings reader before handing off to ProcessInstallDetail. That method checks path
 * safety, then file length, then file hash, and stops at the first failure with a log entry and a
 * telemetry exception. Only a file that passes all three reaches the _installFile delegate. The
 * delegate defaults to InstallFile, which chooses how to install by extension, and SetInstallFile
 * can replace it.
 */
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Enums;
using PathSafetyEnum = Intel.DSA.CommonCore.Models.PathSafetyEnum;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.IO;
using DSACommunicationServiceProxy;
using ServiceProxyModels = DSACommunicationServiceProxy;

namespace DSAServiceHelper
{
    internal class Install : LoggingBaseClass
    {
        /// <summary>
        /// Takes the install detail, the directory, the extension with its leading dot and the
        /// record id, and returns a process id or -1. ProcessInstallDetail calls it only after the
        /// file has passed every check, so replacing it changes what runs after the checks.
        /// </summary>
        Func<ServiceProxyModels.InstallDetail, string, string, int, int> _installFile;

        /// <summary>
        /// Set in the constructor, but the public setter lets a caller replace it.
        /// ProcessInstallDetail uses only its IsFileSafe result, and only SafeFile lets the install
        /// continue.
        /// </summary>
        public IFileSystemSafety FileSystemSafety { get; set; }

        // This exists so we don't call the InstallFile InstallationHelper method.
        public void SetInstallFile(Func<ServiceProxyModels.InstallDetail, string, string, int, int> installFile)
        {
            // If the delegate is null, invoking it throws inside ProcessInstallDetail's try block,
            // so the error is logged and reported as an install start failure, and -1 is returned.
            _installFile = installFile;
        }

        public Install()
        {
            FileSystemSafety = new FileSystemSafetyController(new FileSystemController());
            _installFile = InstallFile;
        }

        /// <summary>
        /// Returns -1 in three cases: the service call throws, it yields no detail, or no usable
        /// directory is found. Otherwise it returns ProcessInstallDetail's result.
        /// </summary>
        internal int Start(int downloadCenterRecordId)
        {
            TraceMethodStart($"downloadCenterRecordId: {downloadCenterRecordId}");

            const int InvalidProcessId = -1;

            int returnValue = InvalidProcessId;

            ServiceProxyModels.InstallDetail installDetail;
            try
            {
                // The client is disposed as soon as the detail is read. An exception from creating
                // the client, making the call or disposing it falls into the catch below and
                // leaves installDetail null.
                using (var client = new DsaClient(ServiceEndpoints.CreateBinding(), ServiceEndpoints.DsaAddress))
                {
                    installDetail = client.GetInstallDetail(downloadCenterRecordId);
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
                installDetail = null;
            }

            if (installDetail is not null)
            {
                // The settings fallback applies only when DownloadDirectory is null. An empty or
                // blank value from the detail is not replaced, so the whitespace check below
                // rejects it and -1 is returned.
                string downloadDirectory = installDetail.DownloadDirectory ?? ((ISettingsRead)new SettingsReadController()).GetDsaDownloadDirectory();
                if (!string.IsNullOrWhiteSpace(downloadDirectory))
                {
                    returnValue = ProcessInstallDetail(downloadCenterRecordId, installDetail, downloadDirectory);
                }
                else
                {
                    Logging.TraceError("Invalid download directory", GetType());
                }
            }
            else
            {
                Logging.TraceError($"Failed to get install detail for {downloadCenterRecordId}", GetType());
            }

            TraceMethodEnd(returnValue);
            return returnValue;
        }

        /// <summary>
        /// The checks run in a fixed order: path safety, then size, then hash. Each failure logs,
        /// records its own telemetry exception type and leaves the result at -1.
        /// </summary>
        internal int ProcessInstallDetail(int downloadCenterRecordId, ServiceProxyModels.InstallDetail installDetail, string downloadDirectory)
        {
            TraceMethodStart($"downloadCenterRecordId: {downloadCenterRecordId}");

            const int InvalidProcessId = -1;

            int returnValue = InvalidProcessId;

            string filePath = Path.Combine(downloadDirectory, installDetail.FileName);
            PathSafetyEnum fileSafety = FileSystemSafety.IsFileSafe(filePath);
            if (fileSafety == PathSafetyEnum.SafeFile)
            {
                var fileInfo = new FileInfo(filePath);
                // Compares exact byte counts before hashing, so a file whose length already
                // differs is never hashed. For example, a 1,048,576-byte file against a FileSize
                // of 1,048,575 fails here.
                if (fileInfo.Length == installDetail.FileSize)
                {
                    string fileHash;
                    try
                    {
                        // If hashing throws, the method returns -1 early and still calls
                        // TraceMethodEnd, so its start and end traces stay paired.
                        fileHash = SecurityController.CalculateDownloadCenterFileHash(filePath);
                    }
                    catch (Exception ex)
                    {
                        Logging.TraceError($"Unable to calculate hash for record {downloadCenterRecordId}", ex, GetType());
                        Telemetry.RecordException(new HashCalculationFailedException($"{downloadCenterRecordId}"), GetType(), installDetail.FromIntegrationBridge);
                        TraceMethodEnd(returnValue);
                        return returnValue;
                    }

                    // The ordinal case-insensitive comparison lets a digest in upper or lower case
                    // match, so "AB12" equals "ab12". A null expected hash makes Equals return
                    // false and takes the wrong-hash branch.
                    if (fileHash.Equals(installDetail.FileHash, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // fileInfo.Extension includes the dot, for example ".zip". InstallFile
                            // throws for unknown types and for archives with nothing to install,
                            // and those exceptions are caught here.
                            returnValue = _installFile(installDetail, downloadDirectory, fileInfo.Extension, downloadCenterRecordId);
                        }
                        catch (Exception ex)
                        {
                            Logging.TraceError($"Failed to start installer for {downloadCenterRecordId}", ex, GetType());
                            Telemetry.RecordException(new InstallStartFailedException($"{downloadCenterRecordId}"), GetType(), installDetail.FromIntegrationBridge);
                        }
                    }
                    else
                    {
                        Logging.TraceError($"Wrong file hash for {downloadCenterRecordId}", GetType());
                        Telemetry.RecordException(new HashIncorrectException($"{downloadCenterRecordId}"), GetType(), installDetail.FromIntegrationBridge);
                    }
                }
                else
                {
                    Logging.TraceError($"Wrong file size for {downloadCenterRecordId}", GetType());
                    Telemetry.RecordException(new FileSizeIncorrectException($"{downloadCenterRecordId}"), GetType(), installDetail.FromIntegrationBridge);
                }
            }
            else
            {
                Logging.TraceError($"Unsafe file for {downloadCenterRecordId}, {fileSafety}", GetType());
                // Unlike the other telemetry exceptions, this one carries no record id. The safety
                // result appears only in the log line.
                Telemetry.RecordException(new UnsafeFileException(), GetType(), installDetail.FromIntegrationBridge);
            }

            TraceMethodEnd(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Rebuilds the file path from the directory and the detail's FileName, so the extension
        /// passed in must belong to that same file.
        /// </summary>
        private int InstallFile(ServiceProxyModels.InstallDetail installDetail, string directory, string extension, int downloadCenterRecordId)
        {
            TraceMethodStart($"extension: {extension}, recordId: {downloadCenterRecordId}");

            const int InstallationError = -1;

            var installationHelper = new InstallationHelper();

            int returnValue;
            string installFile = Path.Combine(directory, installDetail.FileName);
            // Upper-casing with the invariant culture makes the match case-insensitive, so ".Zip"
            // and ".zip" both reach the ".ZIP" case.
            switch (extension.ToUpperInvariant())
            {
                case ".ZIP":
                    // The archive is extracted beside itself. A null result means no folder could
                    // be chosen or extraction failed, and that returns -1 directly.
                    string extractDirectory = installationHelper.ExtractArchive(installFile);
                    if (extractDirectory is null)
                    {
                        return InstallationError;
                    }

                    string executable = installationHelper.FindExesInDirectory(extractDirectory);
                    if (!string.IsNullOrWhiteSpace(executable))
                    {
                        // Runs the executable from its own folder inside the extract, not from the
                        // download directory. An executable takes priority over an MSI, and an MSI
                        // takes priority over an INF.
                        returnValue = installationHelper.StartExecutableInShell(executable, Path.GetDirectoryName(executable), installDetail.InstallOptions);
                    }
                    else
                    {
                        string msi = installationHelper.FindMsisInDirectory(extractDirectory);
                        if (!string.IsNullOrWhiteSpace(msi))
                        {
                            returnValue = installationHelper.StartMsi(msi, Path.GetDirectoryName(msi), installDetail.InstallOptions);
                        }
                        else
                        {
                            // INF lookup is the last fallback and uses the detail's
                            // FirstHardwareId to choose among several INF files.
                            string inf = installationHelper.FindInfInDirectory(extractDirectory, installDetail.FirstHardwareId);
                            if (!string.IsNullOrWhiteSpace(inf))
                            {
                                returnValue = installationHelper.InstallInf(inf);
                            }
                            else
                            {
                                // Propagates to ProcessInstallDetail, which logs it and records
                                // InstallStartFailedException.
                                throw new Exception("No files found to install");
                            }
                        }
                    }

                    break;

                case ".EXE":
                    returnValue = installationHelper.StartExecutableInShell(installFile, directory, installDetail.InstallOptions);
                    break;

                case ".MSI":
                    returnValue = installationHelper.StartMsi(installFile, directory, installDetail.InstallOptions);
                    break;

                default:
                    // Any extension other than .zip, .exe or .msi, including an empty one, ends
                    // here and is reported by the caller as a failed install start.
                    throw new Exception("File type " + extension + " is unknown.");
            }

            TraceMethodEnd(returnValue);
            return returnValue;
        }
    }
}
