/*
 * WCF download contract: start downloads for a set of record ids, poll per-record progress, and
 * cancel one record or pass a null id.
 */
using System.Collections.Generic;
using System.ServiceModel;
using DSARestService.ClientModels;

namespace DSAExternalService
{
    [ServiceContract]
    public interface IDownload
    {
        [OperationContract]
        void StartDownload(ulong sessionId, List<uint> recordIds);

        [OperationContract]
        List<DownloadStatus> DownloadProgress(ulong sessionId);

        [OperationContract]
        void CancelDownload(ulong sessionId, uint? recordId);
    }
}
