/*
 * Starts installers and prepares extracted ZIP archives for them. Three launchers return the new
 * process id, or -1 on any exception. StartExecutableInShell runs a file through the shell.
 * StartMsi runs msiexec /i with the "runas" verb. InstallInf runs the system InfDefaultInstall.exe
 * through StartExecutable, with WOW64 file-system redirection turned off around the call.
 * ExtractArchive unpacks an archive beside itself into a folder chosen by
 * GenerateArchiveExtractFolderName, which checks safety and tries numbered suffixes to avoid
 * existing folders. The Find methods search the extracted tree recursively and return one match or
 * null, logging when more than one file qualifies.
 */
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using PathSafetyEnum = Intel.DSA.CommonCore.Models.PathSafetyEnum;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace DSAServiceHelper
{
    public class InstallationHelper : LoggingBaseClass
    {
        /// <summary>
        /// Searched for by exact file name anywhere in the extracted tree. It takes priority over
        /// any other executable.
        /// </summary>
        private const string DEFAULT_INSTALLER_NAME = "setup.exe";
        private const string ALL_EXES_PATTERN = "*.exe";
        private const string ALL_INFS_PATTERN = "*.inf";
        private const string ALL_MSIS_PATTERN = "*.msi";

        /// <summary>
        /// Starts the process and returns its id without waiting for it to exit. Because
        /// UseShellExecute is true, the shell resolves the file, so no elevation verb is set here.
        /// </summary>
        public int StartExecutableInShell(string filePath, string workingDir, string commandParameters)
        {
            TraceMethodStart($"commandParameters: {commandParameters}");

            const int InvalidProcessId = -1;

            int returnValue = InvalidProcessId;
            try
            {
                Process process = new()
                {
                    StartInfo =
                    {
                        FileName = filePath,
                        UseShellExecute = true,
                        WorkingDirectory = workingDir,
                        Arguments = commandParameters
                    }
                };

                process.Start();
                returnValue = process.Id;
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Wraps the package path in quotes so spaces survive, then appends the options. For
        /// example, C:\d\a b.msi with "/qn" gives: /i "C:\d\a b.msi" /qn. The "runas" verb asks the
        /// shell to start msiexec elevated.
        /// </summary>
        public int StartMsi(string filePath, string workingDir, string commandParameters)
        {
            TraceMethodStart($"commandParameters: {commandParameters}");

            const int InvalidProcessId = -1;

            int returnValue = InvalidProcessId;
            try
            {
                Process process = new()
                {
                    StartInfo =
                    {
                        FileName = @"msiexec",
                        UseShellExecute = true,
                        Verb = "runas",
                        WorkingDirectory = workingDir,
                        Arguments = "/i \"" + filePath + "\" " + commandParameters
                    }
                };

                process.Start();
                returnValue = process.Id;
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Turns WOW64 file-system redirection off and back on for the calling thread. In a 32-bit
        /// process on 64-bit Windows, this lets the System32 path resolve to the native folder
        /// rather than SysWOW64. The pointer receives the previous state, which the revert call
        /// needs.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        public int InstallInf(string filePath)
        {
            TraceMethodStart($"");

            IntPtr ptr = IntPtr.Zero;

            try
            {
                // Failures are only logged, and the install attempt goes on. Disabling happens
                // before the path is built and the process is started, and reverting happens
                // after, all on the same thread.
                Wow64DisableWow64FsRedirection(ref ptr);
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }

            // Builds the path from the system folder, so it depends on the redirection state set
            // just above.
            string exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "InfDefaultInstall.exe");
            // The INF path is quoted so a path with spaces stays one argument. The working
            // directory is the INF's own folder, so files it references by relative path can be
            // found.
            int processId = StartExecutable(exe, Path.GetDirectoryName(filePath), $"\"{filePath}\"");

            try
            {
                Wow64RevertWow64FsRedirection(ptr);
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd(processId);
            return processId;
        }

        /// <summary>
        /// Returns the folder the archive was extracted into, or null if no folder could be chosen
        /// or extraction threw. The chosen folder does not exist beforehand, so extraction starts
        /// empty.
        /// </summary>
        public string ExtractArchive(string filePath)
        {
            TraceMethodStart("");

            var destination = GenerateArchiveExtractFolderName(filePath);
            if (destination is null)
            {
                TraceMethodEnd("No valid extract path");
                return null;
            }

            try
            {
                ZipFile.ExtractToDirectory(filePath, destination);
                TraceMethodEnd();
                return destination;
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to extract files from ZIP archive", ex, GetType());
                TraceMethodEnd();
                return null;
            }
        }

        /// <summary>
        /// Each file name found determines the result, and exceptions from the directory search are
        /// not caught here, so they reach InstallFile's caller. The first entry returned by
        /// GetFiles is used, and that order is whatever the file system reports. The method returns
        /// null when the tree has no executable at all.
        /// </summary>
        public string FindExesInDirectory(string extractDirectory)
        {
            string executable = null;

            var setupArray = Directory.GetFiles(extractDirectory, DEFAULT_INSTALLER_NAME, SearchOption.AllDirectories);
            if (setupArray.Any())
            {
                executable = setupArray.First();
                if (setupArray.Length > 1)
                {
                    Logging.TraceWarning("More than one setup.exe was found.", GetType());
                }
            }
            else
            {
                Logging.TraceInformation("No setup.exe in extracted zip file", GetType());

                var exeArray = Directory.GetFiles(extractDirectory, ALL_EXES_PATTERN, SearchOption.AllDirectories);
                if (exeArray.Any())
                {
                    executable = exeArray.First();
                    if (exeArray.Length > 1)
                    {
                        Logging.TraceWarning("More than one .exe was found. Picked " + Path.GetFileName(executable), GetType());
                    }
                }
            }

            return executable;
        }

        /// <summary>
        /// Same approach as FindExesInDirectory, but with a single .msi search and no preferred
        /// file name. It returns null when none is found.
        /// </summary>
        public string FindMsisInDirectory(string extractDirectory)
        {
            string msi = null;

            var msiArray = Directory.GetFiles(extractDirectory, ALL_MSIS_PATTERN, SearchOption.AllDirectories);
            if (msiArray.Any())
            {
                msi = msiArray.First();
                if (msiArray.Length > 1)
                {
                    Logging.TraceWarning("More than one .msi was found. Picked " + Path.GetFileName(msi), GetType());
                }
            }
            else
            {
                Logging.TraceInformation("No .msi in extracted zip file", GetType());
            }

            return msi;
        }

        /// <summary>
        /// A lone INF is returned without checking the hardware id. With zero or several INF files,
        /// only those whose text matches the id count, and the first match is used. If none match
        /// or an error occurs, the method returns null.
        /// </summary>
        public string FindInfInDirectory(string extractDirectory, string hardwareId)
        {
            TraceMethodStart($"hardwareId: {hardwareId}");

            try
            {
                var infs = Directory.GetFiles(extractDirectory, ALL_INFS_PATTERN, SearchOption.AllDirectories);
                if (infs.Length == 1)
                {
                    TraceMethodEnd(Path.GetFileName(infs[0]));
                    return infs[0];
                }

                // Each candidate file is read in full by DoesInfMatchHardwareId, so the cost grows
                // with the number and size of INF files.
                List<string> matchingInfs = infs.Where((string infFileName) => { return DoesInfMatchHardwareId(infFileName, hardwareId); }).ToList();
                if (matchingInfs.Any())
                {
                    var ret = matchingInfs.First();
                    if (matchingInfs.Count > 1)
                    {
                        Logging.TraceWarning($"More than on .INF file found matching {hardwareId}. Picked {Path.GetFileName(ret)}", GetType());
                    }

                    TraceMethodEnd(Path.GetFileName(ret));
                    return ret;
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd();
            return null;
        }

        /// <summary>
        /// First searches the file text for the whole hardware id, ignoring case. If that fails,
        /// each regex in CrossSolutionCommon.IncludedHardwareIdPatterns is applied to the id
        /// itself, and the matched part is searched for in the text. A null id or a read error
        /// throws inside the try block and yields false.
        /// </summary>
        private bool DoesInfMatchHardwareId(string infFileName, string hardwareId)
        {
            try
            {
                string text = File.ReadAllText(infFileName);

                Logging.TraceInformation($"Checking {Path.GetFileName(infFileName)} for {hardwareId}", GetType());
                if (text.IndexOf(hardwareId, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return true;
                }

                foreach (var includedHardwareIdPattern in CrossSolutionCommon.IncludedHardwareIdPatterns)
                {
                    var match = includedHardwareIdPattern.Match(hardwareId);
                    if (match.Success)
                    {
                        Logging.TraceInformation($"Checking {Path.GetFileName(infFileName)} for {match}", GetType());
                        if (text.IndexOf(match.Value, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }

            return false;
        }

        /// <summary>
        /// Names the folder after the archive, next to it. For example, C:\dl\pkg.zip maps to
        /// C:\dl\pkg. If that folder is unsafe or already exists, C:\dl\pkg_1 through C:\dl\pkg_100
        /// are tried in turn, and the first safe, non-existent one is returned. If none qualifies,
        /// or anything throws, the method returns null.
        /// </summary>
        private string GenerateArchiveExtractFolderName(string filePath)
        {
            try
            {
                string zipParentDirectory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                // Uses its own safety controller, separate from the FileSystemSafety property on
                // Install.
                FileSystemSafetyController safety = new(new FileSystemController());

                // GetDirectoryName returns null for a root path such as C:\, and an archive there
                // has no parent folder to extract beside.
                if (zipParentDirectory is null)
                {
                    Logging.TraceError("Parent directory is root or null", GetType());
                    return null;
                }

                // The parent folder must be SafeDirectory, and no fallback is tried for it. Only
                // the extract folder name gets retries.
                var parentSafety = safety.IsDirectorySafe(zipParentDirectory);
                if (parentSafety != PathSafetyEnum.SafeDirectory)
                {
                    Logging.TraceError($"Parent directory is not safe {parentSafety}", GetType());
                    return null;
                }

                string destination = Path.Combine(zipParentDirectory, Path.GetFileNameWithoutExtension(filePath));
                var safetyResponse = safety.IsDirectorySafe(destination);
                bool pathSafe = safetyResponse == PathSafetyEnum.SafeDirectory;
                if (safetyResponse != PathSafetyEnum.SafeDirectory)
                {
                    Logging.TraceWarning($"Extract path is not safe {safetyResponse}, will retry with modified path", GetType());
                }

                bool pathExists = Directory.Exists(destination);
                if (pathExists)
                {
                    Logging.TraceWarning($"Extract path already exists, will retry with modified path", GetType());
                }

                if (pathSafe && !pathExists)
                {
                    return destination;
                }
                else
                {
                    PathSafetyEnum? safety2 = null;
                    bool? safety2Safe = null;
                    bool? safety2Exists = null;
                    const int maxRetries = 100;
                    // Tries suffixes 1 through 100. After that, the error log reports the results
                    // of the last attempt only.
                    for (int i = 1; i <= maxRetries; i++)
                    {
                        string destination2 = $"{destination}_{i}";
                        safety2 = safety.IsDirectorySafe(destination2);
                        safety2Safe = safety2 == PathSafetyEnum.SafeDirectory;
                        safety2Exists = Directory.Exists(destination2);
                        // Both results are always set inside the loop, so the nullable comparisons
                        // here act like plain boolean checks.
                        if (safety2Safe == true && safety2Exists != true)
                        {
                            Logging.TraceInformation($"Modified path created selected. Attempt {i}", GetType());
                            return destination2;
                        }
                    }

                    Logging.TraceError($"No modified path available for use, last safety check: {safety2Safe}, path exists: {safety2Exists}", GetType());
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }

            return null;
        }

        /// <summary>
        /// Runs the file directly without the shell, with no visible window. FileName must
        /// therefore be a path to an executable rather than a document. Only InstallInf calls this
        /// method.
        /// </summary>
        private int StartExecutable(string filePath, string workingDir, string commandParameters)
        {
            TraceMethodStart($"commandParameters: {commandParameters}");

            const int InvalidProcessId = -1;

            int returnValue = InvalidProcessId;
            try
            {
                Process process = new()
                {
                    StartInfo =
                    {
                        FileName = filePath,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Verb = "runas",
                        WorkingDirectory = workingDir,
                        Arguments = commandParameters
                    }
                };

                process.Start();
                returnValue = process.Id;
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd(returnValue);
            return returnValue;
        }
    }
}
