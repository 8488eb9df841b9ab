using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelleZo.Controllers.Session;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Enums;

namespace DSARestService
{
    /// <summary>
    /// Rest verb for installs: starts and cancels the installs of the session's downloaded updates.
    /// </summary>
    public class Install : LoggingBaseClass
    {
        public async Task Start(List<int> updateIds, InstallMode installMode)
        {
            TraceMethodStart($"{string.Join(", ", updateIds)} ({installMode})");
            await PersistentSession.GetInstance().StartInstalls(updateIds.Select(id => (uint)id).ToList());
        }

        /// <summary>
        /// Cancels the install of one update, or all of them where no id is given.
        /// </summary>
        public Task Cancel(int? updateId)
        {
            PersistentSession.GetInstance().CancelInstall((uint?)updateId);
            return Task.FromResult(0);
        }
    }
}
