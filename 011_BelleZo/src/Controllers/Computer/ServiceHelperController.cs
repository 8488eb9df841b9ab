using System;
using System.Diagnostics;
using System.IO;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers.Computer
{
    /// <summary>
    /// Starts DSA's service helper (DSAServiceHelper.exe, beside the service) for the jobs the service cannot do
    /// itself: an install (the helper asks the service for the install detail of the update and runs its installer)
    /// and finding the user's Downloads folder (the helper hands it back through SetUserDownloadsDirectory).
    /// </summary>
    public class ServiceHelperController : LoggingBaseClass
    {
        public const string SERVICE_HELPER_FILENAME = "DSAServiceHelper.exe";

        private static readonly ServiceHelperController _instance = new ServiceHelperController();

        public static ServiceHelperController GetInstance()
        {
            return _instance;
        }

        private ServiceHelperController()
        {
        }

        /// <summary>
        /// Starts the helper to install an update: "DSAServiceHelper.exe install &lt;id&gt;".
        /// </summary>
        /// <returns>The helper's process id.</returns>
        public int Install(uint updateId)
        {
            return Start("install " + updateId);
        }

        /// <summary>
        /// Starts the helper to find the user's Downloads folder.
        /// </summary>
        /// <returns>The helper's process id.</returns>
        public int ResolveUserDownloadsDirectory()
        {
            return Start("resolveuserdownloadsdirectory");
        }

        /// <summary>
        /// Starts the helper to open a folder for the user: "DSAServiceHelper.exe openfolder &lt;path&gt;".
        /// </summary>
        /// <returns>The helper's process id.</returns>
        public int OpenFolder(string folderPath)
        {
            return Start("openfolder \"" + folderPath + "\"");
        }

        /// <summary>
        /// Starts the helper to open the ICIP consent program; the helper's exit code is that program's process id.
        /// </summary>
        /// <returns>The helper's process id.</returns>
        public int OpenIcip()
        {
            return Start("openicip");
        }

        /// <summary>
        /// Starts the helper to have the tray take the language setting; the helper's exit code is the tray's language.
        /// </summary>
        /// <returns>The helper's process id.</returns>
        public int UpdateTrayLanguage()
        {
            return Start("updatetraylanguage");
        }

        /// <summary>
        /// Starts the helper to have the tray show the folder dialog, whose result the tray hands to the service.
        /// </summary>
        /// <returns>The helper's process id.</returns>
        public int OpenFolderDialog()
        {
            return Start("openfolderdialog");
        }

        private int Start(string arguments)
        {
            var helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SERVICE_HELPER_FILENAME);
            Logging.TraceInformation($"Starting {helper} {arguments}", GetType(), nameof(Start));
            using (var process = Process.Start(new ProcessStartInfo(helper, arguments) { UseShellExecute = false }))
            {
                return process.Id;
            }
        }
    }
}
