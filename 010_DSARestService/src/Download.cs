using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelleZo.Controllers.Session;
using Intel.DSA.CommonCore.Controllers;

namespace DSARestService
{
    /// <summary>
    /// Rest verb for downloads: starts and cancels the downloads of the session's updates.
    /// </summary>
    public class Download : LoggingBaseClass
    {
        public async Task Start(List<int> recordIds)
        {
            await PersistentSession.GetInstance().StartDownloads(recordIds.Select(id => (uint)id).ToList());
        }

        /// <summary>
        /// Cancels the download of one update, or all of them where no id is given.
        /// </summary>
        public Task Cancel(int? recordId)
        {
            PersistentSession.GetInstance().CancelDownload((uint?)recordId);
            return Task.FromResult(0);
        }
    }
}
