using System;
using System.IO;
using Microsoft.Win32;
using Intel.SUR.Common;
using Analyzer;
namespace Analyzer
{
    /// <summary>
    /// Controller class for OptInOut enroll and unenroll. 
    /// </summary>
    public class ParticipationController
    {
        #region Constants
        private const String UnenrollmentFileName = "Unenroll.tdt";                 // / This is where we log that the user has unenrolled
        /// <summary>
        /// Enrollment is the mere presence of this value. IsEnrolled never reads its data.
        /// </summary>
        private const String EnrollRegistryValue = "run";
       
        #endregion

        #region Private Members
        private string EnrollRegistryKey = "";
        #endregion

        #region Constructor
        /// <summary>
        /// COnstructor for ParticipationController
        /// </summary>
        public ParticipationController()
        {
            // Same key that EsrvRegistryReader reads the collector settings from.
            EnrollRegistryKey = globalData.EsrvRegistryPath + globalData.EsrvRegistryKey;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Enroll the user
        /// </summary>
        /// <param name="intelDataDirectory">The directory from which to remove the unenrollment file if it exists</param>
        public bool Enroll(string intelDataDirectory)
        {
            bool statusOk = false;
            // When already enrolled, this returns false without touching the registry or the file.
            if (!this.IsEnrolled())
            {

                // Checks that the key exists with a read-only open first. The value is only
                // written into an existing key, never into a newly created one.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey))
                {
                    if (key != null)
                    {
                        //switch to write mode
                        RegistryKey rkey = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey, true);
                        if (rkey != null)
                        {
                            rkey.SetValue(EnrollRegistryValue, 1, RegistryValueKind.DWord);
                            statusOk = true;
                            // The unenrollment file is removed only after the value is written. A
                            // failed enroll keeps any earlier unenrollment record.
                            DeleteUnenrollmentFile(intelDataDirectory);
                        }
                    }
                }
            }
            return statusOk;
        }


        /// <summary>
        /// Unernoll user and optionally remove collector telemetry data
        /// </summary>
        /// <param name="deleteData">Indicates whether the collector should remove data</param>
        /// <param name="intelDataDirectory">The directory in which to write the unenrollment file if it doesn't exist</param>
        public bool Unenroll(bool deleteData, string intelDataDirectory, string guid)
        {
            bool statusOk = false;
            // When not enrolled, this returns false and stops no collector.
            if (this.IsEnrolled())
            {
                // stop sample collection
                CollectorInterface esrvInterface = new CollectorInterface();
                EsrvRegistryReader reader = new EsrvRegistryReader();
                CollectorStatusObject statusObj = new CollectorStatusObject(reader);

                // Pass request to support v1.x software stop collection
                statusObj.cmdArgs = "--stop --address 127.0.0.1 --port " + reader.ExtractPort();
                if (!esrvInterface.RequestESRVCommand(statusObj))
                    globalData.addmsg("Warning: Esrv interface requesting stop failed. Code=" + statusObj.exitCode);

                //v2.x using dynamic port to talk to colleector esrv and configure collector shut down
                CollectorStatusObject statusObj2 = new CollectorStatusObject(reader);

                //get all the sub ports from registry "CollectorPorts"  
                statusObj2.ports = esrvInterface.GetRegistrySubKeys();
                // Each port gets its own stop request. A failure is logged and neither ends the
                // loop nor blocks unenrollment.
                foreach (string port in statusObj2.ports)
                {
                    statusObj2.cmdArgs = "--stop --address 127.0.0.1 --port " + port;
                    if (!esrvInterface.RequestESRVCommand(statusObj2))
                        globalData.addmsg("Warning: User Esrv interface requesting stop failed. Code=" + statusObj2.exitCode);
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey))
                {
                    if (key != null)
                    {
                        //switch to write mode
                        RegistryKey rkey = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey, true);
                        if (rkey != null)
                        {
                            try
                            {
                                rkey.DeleteValue(EnrollRegistryValue);
                                // The result reflects only the value deletion. Failed stop
                                // requests do not change it.
                                statusOk = true;
                            }
                            catch (Exception ex)
                            {
                                globalData.addmsg("Warning: Optout cannot delete the reg value " + EnrollRegistryKey+@"\run");
                                globalData.addmsg("Warning: Exception: " + ex.Message.ToString());
                            }
                        }
                        else
                            globalData.addmsg("Warning: Optout cannot open the reg key " + EnrollRegistryKey);
                    }
                    else

                        globalData.addmsg("Warning: Optout cannot open the reg key " + EnrollRegistryKey);

                }
                // The file is written even if deleting the registry value failed.
                if (deleteData)
                {
                    this.CreateUnenrollmentFile(intelDataDirectory,guid);
                }
            }

            return statusOk;
        }


        public bool IsEnrolled()
        {
            bool enrolled = false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EnrollRegistryKey))
            {
                if (key != null)
                {
                    if (key.GetValue(EnrollRegistryValue) != null)
                        enrolled = true;
                }
            }
            return enrolled;
        }
        #endregion

        #region Internal Helper Methods
        /// <summary>
        /// Creates an unenrollment file. This is done to make sure this data doesn't get removed in the baseline check,
        /// for managed machines.
        /// </summary>
        internal void CreateUnenrollmentFile(string intelDataDirectory,string guid)
        {
            string testPath = Path.Combine(intelDataDirectory, "UpldReports");
            if (!Directory.Exists(testPath))
            {
                Directory.CreateDirectory(testPath);
            }
            string testFile = Path.Combine(testPath, UnenrollmentFileName);

            // Replacing the file means it only ever holds the latest guid and time.
            if (File.Exists(testFile))
            {
                CommonHelper.SafeDeleteFile(testFile);
            }

            using (TextWriter writer = File.CreateText(testFile))
            {
                writer.WriteLine(guid);
                // Local time, formatted with the current culture.
                writer.WriteLine(DateTime.Now);
            }
        }

        /// <summary>
        /// Deletes the unenrollment file
        /// </summary>
        internal void DeleteUnenrollmentFile(string intelDataDirectory)
        {
            // A missing directory or file is a no-op.
            string testPath = Path.Combine(intelDataDirectory, "UpldReports");
            if (Directory.Exists(testPath))
            {
                string testFile = Path.Combine(testPath, UnenrollmentFileName);
                if (File.Exists(testFile))
                {
                    CommonHelper.SafeDeleteFile(testFile);
                }
            }
        }
        #endregion
    }

}
