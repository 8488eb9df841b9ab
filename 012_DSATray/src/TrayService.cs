using System;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using DSACommunicationServiceProxy;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using static Intel.DSA.CommonCore.Global;

namespace DSATray
{
    /// <summary>
    /// Serves <see cref="ITray"/>: the DSA service helper's calls into the tray.
    /// </summary>
    public class TrayService : ITray, IDisposable
    {
        private bool _stopRequested;

        /// <summary>
        /// Stops the tray once the caller has its reply and closes its session (<see cref="Dispose"/>).
        /// </summary>
        public void Stop()
        {
            Logging.TraceInformation("Stop requested", GetType());
            _stopRequested = true;
        }

        /// <summary>
        /// Called at the end of the caller's session.
        /// </summary>
        public void Dispose()
        {
            if (_stopRequested)
            {
                Program.Stop();
            }
        }

        /// <summary>
        /// Shows the folder dialog on a thread of its own and hands the choice to the DSA service.
        /// </summary>
        public void OpenFolderDialog()
        {
            var thread = new Thread(ShowFolderDialog);
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Takes the language setting, or the user's language where it is the system default.
        /// </summary>
        /// <returns>The tray's <see cref="UserLanguage"/>, or -1.</returns>
        public int UpdateLanguage()
        {
            try
            {
                ISettingsRead settings = new SettingsReadController();
                UserLanguage language = Localization.GetUserLanguageFromLanguageSetting(settings.GetLanguageSetting(), CultureInfo.InstalledUICulture.Name);
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = Localization.CultureInfoFromUserLanguage(language);
                Logging.TraceInformation($"Language: {language}", GetType());
                return (int)language;
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
                return -1;
            }
        }

        public void RestartLogging()
        {
            Program.InitializeLogging();
            Logging.TraceInformation("Logging restarted", GetType());
        }

        private void ShowFolderDialog()
        {
            SelectFolderResult result = SelectFolderResult.Cancelled;
            string selectedFolder = null;
            try
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        result = SelectFolderResult.FolderSelected;
                        selectedFolder = dialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to open the folder dialog", ex, GetType());
                result = SelectFolderResult.ErrorDialogOpen;
            }

            try
            {
                using (var client = new DsaClient(ServiceEndpoints.CreateBinding(), ServiceEndpoints.DsaAddress))
                {
                    client.OpenFolderDialogResult(result, selectedFolder);
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError($"Failed to tell the service the folder dialog's result {result}", ex, GetType());
            }
        }
    }
}
