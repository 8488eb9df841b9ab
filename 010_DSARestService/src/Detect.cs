using System;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using System.Threading.Tasks;
using BelleZo.Controllers.Computer;
using BelleZo.Controllers.Session;
using BelleZo.Models;

namespace DSARestService
{
    /// <summary>
    /// Rest verb for Detection events
    /// </summary>
    public class Detect : LoggingBaseClass
    {
        public async Task<ScanResults> GetProductsAndDownloads(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge, PersistentSession.GetInstance().GetResults);
        }


        public async Task<ScanResults> GetProductsAndDownloadsRefresh(UserLanguage userLanguage, int historyPageSize,
            bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge, PersistentSession.GetInstance().GetResultsRefresh);
        }

        public async Task<ScanResults> GetProductsAndDownloadsAfterInstall(UserLanguage userLanguage, int historyPageSize,
            bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge,
                PersistentSession.GetInstance().GetResultsAfterInstall);
        }


        private async Task<ScanResults> GetProductsAndDownloadsCommon(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge, 
            Func<UserLanguage, Int32, Boolean, Task<ScanResults>> getResults)
        {
            Localization.SetThreadCulture(userLanguage);
           
            ScanResults returnVal = await getResults(userLanguage, historyPageSize, fromIntegrationBridge);
            SystemReportController systemReportController = new SystemReportController(new SettingsController(), PersistentSession.GetInstance().GetSystemGatherTranslations());
            systemReportController.GenerateReport(returnVal, userLanguage, PersistentSession.GetInstance().GetSystemReportTemplate(), SystemReportOutputType.Summary);
            return returnVal;
        }
    }
}
