using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// Copies files matching the configured patterns into a "DebugLogs" folder under the upload
    /// location, trims the oldest until under 5 MiB, then zips it.
    /// </summary>
    public class CreateDebugZipTask : AnalyzerTaskBase
    {
        public const string ID = "CreateDebugZipTask";
        internal static readonly string RelativeDebugFolderName = "DebugLogs";
        internal static readonly string ParameterDebugFilePrefix = "debuglogfiles=";

        private HashSet<string> DebugFileSet = new HashSet<string>();
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes.
        /// </summary>
        private const long MAX_TARGET_DIR_SIZE_BYTES = 5 * 1024 * 1024; // 5 Mb

        public CreateDebugZipTask(List<string> dependencies, string paramString = null)
            : base(AnalyzerTask.CreateDebugZipTask.ID, dependencies, paramString)
        {
            if (paramString == null)
            {
                return;
            }

            // Parse parameter string
            if (!paramString.StartsWith(ParameterDebugFilePrefix))
            {
                return;
            }

            // Replace removes every occurrence of the prefix, not only the leading one.
            paramString = paramString.Replace(ParameterDebugFilePrefix, "");

            var debugfiles = paramString.Split(';');

            foreach (var tracelogfile in debugfiles)
            {
                // The set drops repeated patterns, compared case-sensitively.
                if (!string.IsNullOrEmpty(tracelogfile) && !string.IsNullOrWhiteSpace(tracelogfile))
                {
                    DebugFileSet.Add(tracelogfile);
                }
            }
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            if (options == null)
            {
                return;
            }

            Logger = options.Logger;

            // This collector adds "DebugLogs" zip for upload
            try
            {
                string location = options.UploadDataLocation;

                List<string> sourceDirForRawFiles = new List<string>
                {
                    location,
                    options.CollectorDataLocation,
                    options.CollectorInstallLocation,
                    Path.Combine(options.CollectorInstallLocation, "x64")
                    
                };

                // Add to list of directories from where to look for default files
                // List of top level "UserData" folders
                List<string> alluserfolders = new List<string>(CommonHelper.GetAllUserDataFolders(Logger, false));

                sourceDirForRawFiles.AddRange(alluserfolders);

                string zipfile;
                string tick = options.StartTime.ToString("yyyyMMddHHmmss");

                string dstFolderPath = Path.Combine(location, (RelativeDebugFolderName));


                // Every pattern is tried in every directory.
                foreach (string dir in sourceDirForRawFiles)
                {
                    foreach (var debugfilepattern in DebugFileSet)
                    {
                        CommonHelper.CopyFilesFromSourceToTarget(dir, dstFolderPath, debugfilepattern, true, Logger);
                    }
                }


                // Once debug log files are copied at the destination folder, determine the total size of the log files. If the total size of the log exceeds the max dest size
                // then remove the oldest log files so that we don't uplaod unnecessay bulky logs
                long totalFileSizeBytes = 0;

                var targetDirInfo = new DirectoryInfo(dstFolderPath);
                // This query is deferred, so each loop below lists the folder again, oldest write
                // first.
                var targetFilesOrderedByOldest = from f in targetDirInfo.EnumerateFiles()
                    orderby f.LastWriteTime select f;

                // Determine log files size
                foreach (var debugLogFile in targetFilesOrderedByOldest)
                {
                    totalFileSizeBytes += debugLogFile.Length;
                }

                // Prepare list of old log files that need to be removed to free up some space
                List<string> fileForRemoval = new List<string>();

                long totalFileSizeBytes2 = totalFileSizeBytes;
                // A total of exactly the limit is not trimmed.
                if (totalFileSizeBytes > MAX_TARGET_DIR_SIZE_BYTES)
                {
                    
                    Logger.Log(SvcLogger.LogLevel.Information, string.Format("Trimming DebugZip because size: {0} > max target dir size: {1}", totalFileSizeBytes, MAX_TARGET_DIR_SIZE_BYTES));
                    // Oldest files go first, and the file that brings the rest below the limit is
                    // removed too: 3, 2 and 2 MiB lose only the 3 MiB file, leaving 4.
                    foreach (var debugLogFile in targetFilesOrderedByOldest)
                    {
                        fileForRemoval.Add(debugLogFile.FullName);
                        totalFileSizeBytes2 -= debugLogFile.Length;
                        if (totalFileSizeBytes2 < MAX_TARGET_DIR_SIZE_BYTES)
                        {
                            break;
                        }
                    }
                }

                // remove the old files before creating the zip
                foreach (var removeFile in fileForRemoval)
                {
                    CommonHelper.SafeDeleteFile(removeFile, Logger);
                }

                // The zip sits beside the "DebugLogs" folder, not inside it.
                zipfile = Path.Combine(location, (RelativeDebugFolderName + "_" + tick + "_" + options.SystemGuid + ".zip"));
                CommonHelper.CreateZipFile(dstFolderPath, zipfile, Logger);
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "Failed on CreateDebugZipTask with " + e.Message);
                Logger.Log(SvcLogger.LogLevel.Warning, "Trace: " + e.StackTrace);
            }
        }
    }
}
