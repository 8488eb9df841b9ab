using BelleZo;
using BelleZo.Controllers.DsaWebClient;
using BelleZo.Controllers.Session;
using BelleZo.Models;
using BelleZo.WcfModels;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using static Intel.DSA.CommonCore.Global;

namespace DSACommunicationService
{
    /// <summary>
    /// Serves <see cref="IDsa"/> and <see cref="IDownload"/>: the calls of the service helper and the tray into the
    /// service.
    /// </summary>
    public class DsaService : LoggingBaseClass, IDsa, IDownload
    {
        public InstallDetail GetInstallDetail(int updateId)
        {
            var installDetail = PersistentSession.GetInstance().GetInstallDetail((uint)updateId);
            Logging.TraceInformation($"Install detail of {updateId}: {installDetail?.FileName ?? "none"}", GetType());
            return installDetail;
        }

        /// <summary>
        /// The number of updates that the last scan found, as it keeps it in the settings.
        /// </summary>
        public AutoDetectDetails GetLastScanDetails()
        {
            return new AutoDetectDetails { AvailableUpdates = DsaApp.Settings.GetNumberUpdatesAvailable() };
        }

        public void AddEventNotification(EventNotificationTypes notificationType)
        {
            Logging.TraceInformation($"Event notification: {notificationType}", GetType());
        }

        /// <summary>
        /// Takes the folder that the user chose in the tray's folder dialog as the downloads directory and tells the
        /// DSA web client the result.
        /// </summary>
        public void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder)
        {
            Logging.TraceInformation($"Folder dialog result: {selectFolderResult} {selectedFolder}", GetType());
            var webSocketController = new WebSocketController();
            switch (selectFolderResult)
            {
                case SelectFolderResult.FolderSelected:
                    new SettingsSourceController().SaveStringSetting("DownloadsDirectory", selectedFolder);
                    webSocketController.SendOpenFolderDialogResult(null, selectedFolder);
                    break;
                case SelectFolderResult.Cancelled:
                    webSocketController.SendOpenFolderDialogResult(WebSocketErrorCode.OpenFolderDialog_UserCancelled, null);
                    break;
                case SelectFolderResult.InvalidFolderSelected:
                    webSocketController.SendOpenFolderDialogResult(WebSocketErrorCode.OpenFolderDialog_InvalidDirectoryChosen, selectedFolder);
                    break;
                default:
                    webSocketController.SendOpenFolderDialogResult(WebSocketErrorCode.OpenFolderDialog_ErrorOpeningDialog, null);
                    break;
            }
        }

        /// <summary>
        /// Keeps the user's language (from the tray's culture) as the setting SystemDefaultLanguage.
        /// </summary>
        public void SetSystemDefaultLanguage(string currentCultureName)
        {
            var userLanguage = Localization.GetUserLanguageFromLanguageSetting(LanguageSetting.SystemDefault, currentCultureName);
            new SettingsSourceController().SaveIntSetting("SystemDefaultLanguage", (int)userLanguage);
        }

        public void SetUserDownloadsDirectory(string userDownloadsDirectory)
        {
            PersistentSession.GetInstance().SetUserDownloadsDirectory(userDownloadsDirectory);
        }
    }
}
