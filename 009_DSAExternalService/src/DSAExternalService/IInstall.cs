/*
 * WCF install contract: start installs for a set of ids, poll per-record status, and cancel one
 * record or pass a null id.
 */
using System.Collections.Generic;
using System.ServiceModel;
using DSARestService.ClientModels;

namespace DSAExternalService
{
    [ServiceContract]
    public interface IInstall
    {
        [OperationContract]
        void StartInstall(ulong sessionId, List<uint> recordIds);

        [OperationContract]
        List<InstallStatus> InstallProgress(ulong sessionId);

        [OperationContract]
        void CancelInstall(ulong sessionId, uint? recordId);
    }
}
