using BelleZo.Interfaces;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Keeps the result of the last scan in the settings (NumberUpdatesAvailable), where the tray's automatic
    /// check reads how many updates are available.
    /// </summary>
    public class AutoCheckScanController
    {
        private readonly ISettings _settings;
        private readonly ISettingsSource _settingsSource = new SettingsSourceController();

        public AutoCheckScanController(ISettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Records the number of updates the last scan found.
        /// </summary>
        /// <param name="numberUpdatesAvailable">The number of available updates.</param>
        /// <param name="userInitiated">True if the user asked for the scan, false if the service made it.</param>
        public void SetAutoDetectDetails(int numberUpdatesAvailable, bool userInitiated)
        {
            if (_settings.GetNumberUpdatesAvailable() != numberUpdatesAvailable)
            {
                _settingsSource.SaveIntSetting("NumberUpdatesAvailable", numberUpdatesAvailable);
            }
        }
    }
}
