/*
 * Builds the scan results for the DSA web client in three variants: standard, refresh and after
 * install. Each public method picks the matching results method on the PersistentSession singleton
 * and wraps it with Adapt. It then hands the wrapped delegate to one shared method, which sets the
 * thread culture from the user's language and awaits the delegate. Adapt runs the session call and
 * its conversion by ResponseAdapter as a task, sized by the history page size.
 */
using System;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using System.Threading.Tasks;
using BelleZo.Controllers.Computer;
using BelleZo.Controllers.Session;
using BelleZo.Models;
using BelleZo;
using BelleZo.Interfaces;

namespace DSARestService
{
    /// <summary>
    /// Rest verb for Detection events
    /// </summary>
    public class Detect : LoggingBaseClass
    {
        public async Task<ScanResults> GetProductsAndDownloads(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            // The method group is bound to the singleton instance when this method is called,
            // before the culture is set.
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge, Adapt(PersistentSession.GetInstance().GetResults));
        }


        public async Task<ScanResults> GetProductsAndDownloadsRefresh(UserLanguage userLanguage, int historyPageSize,
            bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge, Adapt(PersistentSession.GetInstance().GetResultsRefresh));
        }

        public async Task<ScanResults> GetProductsAndDownloadsAfterInstall(UserLanguage userLanguage, int historyPageSize,
            bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge,
                Adapt(PersistentSession.GetInstance().GetResultsAfterInstall));
        }


        private async Task<ScanResults> GetProductsAndDownloadsCommon(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge, 
            Func<UserLanguage, Int32, Boolean, Task<ScanResults>> getResults)
        {
            // Runs before getResults is called, so the culture is set on the calling thread before
            // the adapted work is queued.
            Localization.SetThreadCulture(userLanguage);
           
            ScanResults returnVal = await getResults(userLanguage, historyPageSize, fromIntegrationBridge);
            return returnVal;
        }

        /// <summary>
        /// The session's results for the DSA web client, through <see cref="ResponseAdapter"/>.
        /// </summary>
        private static Func<UserLanguage, int, bool, Task<ScanResults>> Adapt(Func<UserLanguage, ISettings, UiData> getResults)
        {
            // The session call and ResponseAdapter both run inside Task.Run on a pool thread, and
            // DsaApp.Settings is read when that task runs.
            return (userLanguage, historyPageSize, fromIntegrationBridge) =>
                Task.Run(() => new ResponseAdapter().GetResponse(getResults(userLanguage, DsaApp.Settings), historyPageSize));
        }
    }
}
