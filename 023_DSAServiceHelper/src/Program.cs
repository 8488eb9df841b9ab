/*
 * Works as a short-lived command-line helper. Main reads a command word from args[0], plus one
 * more argument for some commands, sets up logging and telemetry, runs the matching action and
 * returns an int exit code. That code starts at -1 and is overwritten only when a command gets far
 * enough to produce its own value. The install command runs the installer directly when the
 * process is already an administrator. Otherwise it relaunches this same executable elevated
 * through RestartAsAdmin with the same two arguments, and the last decimal digit of the exit code
 * records which path ran. Several commands call the tray process through a WCF ChannelFactory on
 * the tray endpoint, and the others start processes or open a folder. Global.Logging and
 * Global.Telemetry are static state shared by all of these paths, and Exit disposes the logger, so
 * it has to be the final step.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
namespace DSAServiceHelper
{
    /// <summary>
    /// Entry point for the helper executable. It keeps no instance state: everything goes through
    /// static methods and the shared Global logging and telemetry objects.
    /// </summary>
    internal class Program
    {
        private const string SERVICE_HELPER_LOG = "ServiceHelper.log";
        private const string ADMIN_SERVICE_HELPER_LOG = "ServiceHelperAdmin.log";

        /// <summary>
        /// Called by DSA with a command and its arguments.
        /// </summary>
        /// <param name="args">
        /// The method is called with...
        ///  0: install
        ///  1: 13230          (Download ID)
        /// </param>
        [STAThread]
        private static int Main(string[] args)
        {
            // Registered first, before the try block, so that exceptions escaping Main's own
            // handlers are still logged. This covers, for example, anything thrown by the final
            // Exit call.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Default result. Every failure branch below leaves this untouched, so a caller sees
            // -1 unless a command explicitly sets another value.
            int exitCode = -1;

            try
            {
                // With no command there is nothing to do. This return comes before logging exists,
                // so nothing is written and Exit is not needed.
                if (args.Length == 0)
                {
                    return exitCode;
                }

                bool isAdmin;
                try
                {
                    // The elevation check must come before logging setup, because it chooses the
                    // log file name and also decides the install path.
                    isAdmin = IsProcessRunningAsAdmin();
                }
                catch (Exception e)
                {
                    // Logging is not set up yet at this point, so the failure is not recorded
                    // anywhere and the process simply returns -1.
                    return exitCode;
                }

                // Set up logging
                Global.Logging = new LoggingController(false);
                // Production builds get a NoLogging instance for network logging, and other builds
                // get a second LoggingController.
                if (Common.IsProdBuild())
                {
                    Global.NetworkLogging = new NoLogging();
                }
                else
                {
                    Global.NetworkLogging = new LoggingController(false);
                }
                // The log folder comes from the settings reader, so the log location is not fixed
                // in this program.
                Intel.DSA.CommonCore.Interfaces.ISettingsRead settings = new Intel.DSA.CommonCore.Controllers.Computer.SettingsReadController();
                string logFolder = settings.GetDsaLocalLogDirectory();
                try
                {
                    // If Initialize throws or leaves IsActive false, the catch below or the check
                    // that follows replaces Global.Logging with NoLogging. The rest of Main can
                    // then log without null checks.
                    Global.Logging.Initialize(logFolder, isAdmin ? ADMIN_SERVICE_HELPER_LOG : SERVICE_HELPER_LOG, true, true);
                    if (!Global.Logging.IsActive)
                    {
                        // Assume this to be a permission problem so the log could not be created in the log folder.
                        Global.Logging = new NoLogging();
                    }
                }
                catch
                {
                    // Initalize involves creating a directory, that might not be possible
                    Global.Logging = new NoLogging();
                }

                // Set up telemetry
                Common.DsaVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // The version comes from this executable's assembly and is stored in Common before
                // the TelemetryController is built with that same string.
                Common.DsaVersionString = Common.DsaVersion.ToString();
                // Telemetry is created before any command runs. If anything earlier throws, the
                // outer catches still call Global.Telemetry, but inside their own try blocks, so a
                // failure there is swallowed.
                Global.Telemetry = new TelemetryController(new DcaTelemetry(), Common.DsaVersionString);

                // Both values stay null if resolving the assembly fails. The log line in the
                // finally block then prints placeholders instead, so the start message is always
                // written.
                string exePath = null;
                string exeVersion = null;
                try
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // CodeBase is a file URI, and Uri.LocalPath turns it into a plain file system
                    // path for the log.
                    exePath = new Uri(assembly.CodeBase).LocalPath;
                    exeVersion = assembly.GetName().Version.ToString();
                }
                catch
                {
                    // Should never happen
                } finally
                {
                    string argsStr = args.Aggregate(new StringBuilder(), (sb, arg) => sb.AppendFormat("{0} ", arg), sb => sb.Remove(sb.Length - 1, 1).ToString());
                    Global.Logging.TraceInformation("Started " + (exePath ?? "(EXE not resolved)") + " (version " + (exeVersion ?? "(version not resolved)") + ") with arguments: " + argsStr, typeof(Program), "Main");
                }

                // Check for minimum required .Net version
                if (!Common.IsRequiredDotNetVersionInstalled())
                {
                    // Since .Net version can possible get upgraded, we check for .Net version on installstartup. If the level is reached, then code continues here and below to installstartup
                    if (args[0] != "installstartup")
                    {
                        // Every command except installstartup stops here with -1 when the required
                        // .NET version is missing. Exit is used so that the logger opened above is
                        // disposed.
                        return Exit(exitCode);
                    }
                }

                // Declared once outside the switch and reused by every tray command. Each of those
                // cases reassigns it in its using statement, and its finally block inspects
                // whichever factory that case created.
                ChannelFactory<DSATrayCommunicationServiceProxy.ITray> factory = null;
                // Command names are compared exactly, so different casing falls through to the
                // default case and returns -1.
                switch (args[0])
                {
                    // install needs exactly one extra argument, an integer id. The exit code ends
                    // in 1 when the installer ran in this process and in 0 when an elevated copy
                    // was started instead.
                    case "install":
                        {
                            try
                            {
                                // Getting the process id is wrapped separately so that a failure
                                // here cannot stop the install.
                                Global.Logging.TraceInformation(string.Format("Install: Process id is {0}", Process.GetCurrentProcess().Id), typeof(Program), "Main");
                            }
                            catch
                            {
                            }
                            // Any other argument count is rejected with a warning and the exit
                            // code stays -1.
                            if (args.Length == 2)
                            {
                                try
                                {
                                    // A non-numeric id only produces an error log entry, and the
                                    // exit code stays -1.
                                    if (int.TryParse(args[1], out int updateId))
                                    {
                                        if (isAdmin)
                                        {
                                            Global.Logging.TraceInformation("Install: running as admin", typeof(Program), "Main");

                                            Install installer = new Install();
                                            // Start returns an int whose sign the comments below
                                            // classify. Multiplying by 10 and adding 1 keeps that
                                            // value and tags it as run in this process. For
                                            // example, 5 becomes 51 and -2 becomes -19.
                                            exitCode = installer.Start(updateId);

                                            Global.Logging.TraceInformation(string.Format("Install: Already elevated. Installer process id is {0}", exitCode), typeof(Program), "Main");
                                            // Success: ok, >0: downloaded (not installed), <0: ServiceHelper error
                                            // Negative errors might have been introduced by installer getting restarted
                                            exitCode *= 10;
                                            // The trailing 1 separates an install done here from
                                            // the elevated-restart case, whose value always ends
                                            // in 0.
                                            exitCode += 1;
                                        }
                                        else
                                        {
                                            Global.Logging.TraceInformation("Install: not running as admin", typeof(Program), "Main");

                                            // Only the command and the id are forwarded. The new
                                            // elevated instance then takes the isAdmin branch
                                            // above and runs the installer itself. This process
                                            // does not wait for it.
                                            int? pid = RestartAsAdmin(args[0] + " " + args[1]);
                                            if (pid.HasValue)
                                            {
                                                // The returned pid is encoded as pid * 10. For
                                                // example, pid 4321 gives exit code 43210, and a
                                                // caller can recover the pid by dividing by 10.
                                                exitCode = pid.Value;
                                                Global.Logging.TraceInformation(string.Format("Install: Restarted as administrator. New process id is {0}", exitCode), typeof(Program), "Main");
                                                // Success: >0: process id * 10 + 0, <0: ServiceHelper error
                                                exitCode *= 10;
                                            }
                                            else
                                            {
                                                // Process.Start with shell execute returned no
                                                // process, so the install falls back to running
                                                // without elevation in this process, using the same
                                                // encoding as the elevated branch.
                                                Global.Logging.TraceWarning("Install: Elevation attempt returned null. Using initial process", typeof(Program), "Main");

                                                Install installer = new Install();
                                                exitCode = installer.Start(updateId);

                                                Global.Logging.TraceInformation(string.Format("Installer process id is {0}", exitCode), typeof(Program), "Main");
                                                // Success: ok, >0: downloaded (not installed), <0: ServiceHelper error
                                                // Negative errors might have been introduced by installer getting restarted
                                                exitCode *= 10;
                                                exitCode += 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached only when TryParse fails, so no install is
                                        // attempted.
                                        Global.Logging.TraceError("Install: Failed to parse " + args[1], typeof(Program), "Main");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions from RestartAsAdmin land here as well, including
                                    // a refused elevation prompt, a process that already exited
                                    // and an out-of-range process id. All of them reset the exit
                                    // code to -1.
                                    string pid = "";
                                    try
                                    {
                                        // The process id is added to the error text when it can be
                                        // read. A failure to read it is logged on its own and does
                                        // not hide the original error.
                                        pid = string.Format(" ({0})", Process.GetCurrentProcess().Id);
                                    }
                                    catch (Exception ex2)
                                    {
                                        Global.Logging.TraceError("Failed to acquire process id:", ex2, typeof(Program), "Main");
                                    }
                                    Global.Logging.TraceError("Install: Failed for " + args[1] + pid + ":", ex, typeof(Program), "Main");
                                    // Failure: <0: ServiceHelper error
                                    exitCode = -1;
                                }
                            }
                            else
                            {
                                Global.Logging.TraceWarning("Invalid command", typeof(Program), "Main");
                            }
                            break;
                        }
                    case "installstartup":
                        try
                        {
                            // The tray path is built from the Program Files directory plus a fixed
                            // folder path, and is not read from settings.
                            string dsaTrayPath = System.IO.Path.Combine(Intel.DSA.CommonCore.Helpers.CommonConstants.ProgramFilesDir, "Intel", "Driver and Support Assistant", "DSATray.exe");
                            Process.Start(dsaTrayPath);

                            if (Common.IsRequiredDotNetVersionInstalled())
                            {
                                Process.Start(GetDsaUrl());
                            }

                            // Set only after both starts succeed. An exception from either start
                            // leaves the code at -1.
                            exitCode = 0;
                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("InstallStartup: Failed", ex, typeof(Program), "Main");
                        }
                        break;
                    // Asks the running tray to stop through its WCF endpoint. Success is reported
                    // only if the Stop call returns without throwing.
                    case "stoptray":
                        {
                            // Stop DSATray
                            try
                            {
                                try
                                {
                                    // The using statement disposes the factory, and the finally
                                    // block below then closes it if it is not faulted and aborts
                                    // it if it is still not closed. A faulted factory is therefore
                                    // aborted instead of closed.
                                    using (factory = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(
                                        new ServiceEndpoint(
                                            ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)), DSACommunicationServiceProxy.ServiceEndpoints.CreateBinding(), DSACommunicationServiceProxy.ServiceEndpoints.TrayAddress)))
                                    {
                                        DSATrayCommunicationServiceProxy.ITray proxy = factory.CreateChannel();
                                        proxy.Stop();
                                    }
                                    exitCode = 0;
                                }
                                catch (Exception ex)
                                {
                                    Global.Logging.TraceError("Failed to stop tray", ex, typeof(Program), "Main");
                                }
                            }
                            finally
                            {
                                // factory is null only if the constructor threw before any
                                // assignment, in which case there is nothing to clean up.
                                if (factory != null)
                                {
                                    if (factory.State != CommunicationState.Faulted)
                                    {
                                        factory.Close();
                                    }
                                    if (factory.State != CommunicationState.Closed)
                                    {
                                        factory.Abort();
                                    }
                                }
                            }
                        }
                        break;
                    // The exit code is the id of the launched process, so a successful result is a
                    // positive pid, not 0.
                    case "openicip":
                        try
                        {
                            // Launch DCA
                            exitCode = Process.Start(Intel.DSA.CommonCore.Helpers.DcaHelper.DcaExecutablePath()).Id;
                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("OpenIcip: Failed", ex, typeof(Program), "Main");
                        }
                        break;
                    // A missing second argument throws inside the try block, so it is logged as a
                    // failure and the exit code stays -1.
                    case "openfolder":
                        try
                        {
                            string folderPath = args[1];
                            // The path must name an existing directory. Otherwise the exception
                            // thrown here is caught right below and logged.
                            if (!Directory.Exists(folderPath))
                            {
                                throw new Exception("Invalid directory specified");
                            }
                            else
                            {
                                Process.Start(folderPath);
                                exitCode = 0;
                            }

                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("OpenFolder: Failed", ex, typeof(Program), "Main");
                        }
                        break;
                    // Asks the tray to show a folder picker. Unlike the other tray commands, a
                    // failure is also reported back to the service, because the service is waiting
                    // for a folder result.
                    case "openfolderdialog":
                        {
                            // Launch folder dialog
                            try
                            {
                                try
                                {
                                    using (factory = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(
                                    new ServiceEndpoint(
                                        ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)), DSACommunicationServiceProxy.ServiceEndpoints.CreateBinding(), DSACommunicationServiceProxy.ServiceEndpoints.TrayAddress)))
                                    {
                                        DSATrayCommunicationServiceProxy.ITray proxy = factory.CreateChannel();
                                        proxy.OpenFolderDialog();
                                    }
                                    exitCode = 0;
                                }
                                catch (Exception ex)
                                {
                                    Global.Logging.TraceError("OpenFolderDialog failed", ex, typeof(Program), "Main");

                                    // Tell the DSA service that the OpenFolderDialog request could not be processed
                                    try
                                    {
                                        // A separate client on the service endpoint sends
                                        // ErrorServiceHelper with no folder. A failure here is
                                        // only logged, and the exit code stays -1.
                                        using (var client = new DSACommunicationServiceProxy.DsaClient(DSACommunicationServiceProxy.ServiceEndpoints.CreateBinding(), DSACommunicationServiceProxy.ServiceEndpoints.DsaAddress))
                                        {
                                            client.OpenFolderDialogResult(DSACommunicationServiceProxy.SelectFolderResult.ErrorServiceHelper, null);
                                        }
                                    }
                                    catch (Exception ex2)
                                    {
                                        Global.Logging.TraceError("Failed to tell service that OpenFolderDialog failed", ex2, typeof(Program), "Main");
                                    }
                                }
                            }
                            finally
                            {
                                if (factory != null)
                                {
                                    if (factory.State != CommunicationState.Faulted)
                                    {
                                        factory.Close();
                                    }
                                    if (factory.State != CommunicationState.Closed)
                                    {
                                        factory.Abort();
                                    }
                                }
                            }
                            break;
                        }
                    // Tells the tray to restart its logging, with the same factory lifecycle and
                    // cleanup as the other tray commands.
                    case "restarttraylogging":
                        {
                            // Restart the logging in DSATray
                            try
                            {
                                try
                                {
                                    using (factory = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(
                                    new ServiceEndpoint(
                                        ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)), DSACommunicationServiceProxy.ServiceEndpoints.CreateBinding(), DSACommunicationServiceProxy.ServiceEndpoints.TrayAddress)))
                                    {
                                        DSATrayCommunicationServiceProxy.ITray proxy = factory.CreateChannel();
                                        proxy.RestartLogging();
                                    }
                                    exitCode = 0;
                                }
                                catch (Exception ex)
                                {
                                    Global.Logging.TraceError("RestartLogging failed", ex, typeof(Program), "Main");
                                }
                            }
                            finally
                            {
                                if (factory != null)
                                {
                                    if (factory.State != CommunicationState.Faulted)
                                    {
                                        factory.Close();
                                    }
                                    if (factory.State != CommunicationState.Closed)
                                    {
                                        factory.Abort();
                                    }
                                }
                            }
                            break;
                        }
                    // The tray's return value becomes the process exit code. It is copied only
                    // after the using block ends without an exception, so a failed call still
                    // returns -1.
                    case "updatetraylanguage":
                        {
                            // Update the language displayed by the tray
                            try
                            {
                                try
                                {
                                    int languageResult = 0;
                                    using (factory = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(
                                    new ServiceEndpoint(
                                        ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)), DSACommunicationServiceProxy.ServiceEndpoints.CreateBinding(), DSACommunicationServiceProxy.ServiceEndpoints.TrayAddress)))
                                    {
                                        DSATrayCommunicationServiceProxy.ITray proxy = factory.CreateChannel();
                                        languageResult = proxy.UpdateLanguage();
                                    }
                                    exitCode = languageResult;
                                }
                                catch (Exception ex)
                                {
                                    Global.Logging.TraceError("UpdateLanguage failed", ex, typeof(Program), "Main");
                                }
                            }
                            finally
                            {
                                if (factory != null)
                                {
                                    if (factory.State != CommunicationState.Faulted)
                                    {
                                        factory.Close();
                                    }
                                    if (factory.State != CommunicationState.Closed)
                                    {
                                        factory.Abort();
                                    }
                                }
                            }
                            break;
                        }
                    // Unknown commands are logged and return -1.
                    default:
                        {
                            Global.Logging.TraceWarning("Invalid command " + args[0], typeof(Program), "Main");
                            break;
                        }
                }

                // Written while Global.Logging is still alive, because the Exit call below
                // disposes it.
                Global.Logging.TraceInformation(string.Format("Exiting with exit code {0}", exitCode), typeof(Program), "Main");
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                try
                {
                    // Only the missing file name is added to the log text. The telemetry entry
                    // below records a ServiceHelperFileNotFoundException built from that name, not
                    // the original exception object.
                    Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Unhandled FileNotFoundException, file: " + fileNotFoundException.FileName, fileNotFoundException, typeof(Program), "Main");
                    Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.ServiceHelperFileNotFoundException("File: " + fileNotFoundException.FileName), typeof(Program), false, "Main");
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Both calls sit in a try with an empty catch, so a logging or telemetry
                    // failure cannot replace the exit code.
                    Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Unhandled exception", ex, typeof(Program), "Main");
                    Global.Telemetry.RecordException(ex, typeof(Program), false, "Main");
                }
                catch
                {
                }
            }
            // Every path that reaches the end of Main returns through Exit, so the log is disposed
            // exactly once.
            return Exit(exitCode);
        }

        private static bool IsProcessRunningAsAdmin()
        {
            // Checks whether the current Windows identity belongs to the built-in Administrators
            // role. Under UAC, a non-elevated token of an admin account reports false here, which
            // sends install through RestartAsAdmin.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Launches the current running process with admin privileges.
        /// </summary>
        /// <returns>
        /// The process id of the new process, null if the process wasn't started.
        /// </returns>
        private static int? RestartAsAdmin(string cmdLine)
        {
            //Need to pass the new process the app path, working directory and command line options
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Shell execute is needed for the runas verb to show the elevation prompt.
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = Environment.CurrentDirectory;
            // Relaunches this same executable, using its CodeBase location as the file name.
            startInfo.FileName = Assembly.GetExecutingAssembly().CodeBase;
            startInfo.Arguments = cmdLine; // append new parameter
            startInfo.Verb = "runas"; // trigger elevation

            Process process;
            try
            {
                // When shell execute does not start a new process, Process.Start returns null
                // instead of throwing, and that case is handled below.
                process = Process.Start(startInfo);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // (The operation was canceled by the user ; ERROR_CANCELLED)
                if (ex.NativeErrorCode == 1223)
                {
                    // Declining the prompt is only logged at information level here. The exception
                    // is still rethrown, and the install branch in Main turns it into exit code
                    // -1.
                    Global.Logging.TraceInformation("User refused elevation request.", typeof(Program), "RestartAsAdmin");
                }
                // Every Win32Exception is rethrown, whether or not it is the cancel code.
                throw;
            }

            if (process == null)
            {
                // Lists the running processes whose names start with DSA, ignoring case. This lets
                // the warning below be read next to any copies that may already be running. The
                // method then returns null.
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    if (p.ProcessName.ToUpperInvariant().StartsWith("DSA"))
                    {
                        Global.Logging.TraceInformation(string.Format("{0} {1}", p.Id, p.ProcessName), typeof(Program), "RestartAsAdmin");
                    }
                }
                Global.Logging.TraceWarning("Failed to restart process (" + startInfo.WorkingDirectory + ", " + startInfo.FileName + ", " + startInfo.Arguments + ")",
                    typeof(Program), "RestartAsAdmin");
            }
            else
            {
                // A process that has already exited is treated as a failed restart, and throwing
                // here makes Main report -1.
                if (process.HasExited)
                {
                    throw new Exception("Failed to restart process (" + startInfo.FileName + ", " + startInfo.Arguments + "): Already exited");
                }

                // The pid is later multiplied by 10 in Main. Rejecting ids above this bound keeps
                // that product inside the int range. For example, 1000000000 * 10 would overflow,
                // while 100000000 * 10 fits.
                if (process.Id < 0 || process.Id > 1000000000)
                {
                    throw new Exception("Failed to restart process (" + startInfo.FileName + ", " + startInfo.Arguments + "): Invalid process id " + process.Id);
                }
            }

            // Returns null only in the null-process case above. Every other outcome either returns
            // a valid pid or throws.
            return process?.Id;
        }

        private static int Exit(int exitcode)
        {
            // The null-conditional operator allows Exit to run even if logging was never assigned.
            // Setting Global.Logging to null afterwards means any later logging call has to handle
            // a missing logger.
            Global.Logging?.Dispose();
            Global.Logging = null;
            return exitcode;
        }

        private static string GetDsaUrl()
        {
            // Production builds open the main site URL, and other builds open the beta URL, both
            // taken from shared resources.
            return Common.IsProdBuild() ? Intel.DSA.CommonCore.Resources.Resources.DsaUrl : Intel.DSA.CommonCore.Resources.Resources.DsaBetaUrl;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject can be a non-Exception object, which can be neither logged nor
            // recorded, so such objects are ignored.
            Exception ex = args.ExceptionObject as Exception;
            if (ex == null)
            {
                // Not interested (and cannot) handle this exception
                return;
            }

            // Mirrors Main's own catch for FileNotFoundException. Only the file name is sent to
            // telemetry, and the handler returns without reaching the general branch.
            FileNotFoundException serviceHelperFileNotFoundException = ex as FileNotFoundException;
            if (serviceHelperFileNotFoundException != null)
            {
                try
                {
                    Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Unhandled FileNotFoundException, file: " + serviceHelperFileNotFoundException.FileName, serviceHelperFileNotFoundException, typeof(Program), "CurrentDomain_UnhandledException");
                    Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.ServiceHelperFileNotFoundException("File: " + serviceHelperFileNotFoundException.FileName), typeof(Program), false, "CurrentDomain_UnhandledException");
                }
                catch
                {
                }
                return;
            }

            try
            {
                // Global.Telemetry may not be set up yet if the failure happened early in Main, so
                // both calls are guarded by an empty catch.
                Intel.DSA.CommonCore.Helpers.CrossSolutionCommon.SafeLogError("Unhandled exception", ex, typeof(Program), "CurrentDomain_UnhandledException");
                Global.Telemetry.RecordException(ex, typeof(Program), false, "CurrentDomain_UnhandledException");
            }
            catch
            {
            }
        }
    }
}
