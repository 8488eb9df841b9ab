/*
 * WCF contract whose single operation returns the self-update check's IsLatestResult.
 */
using System.ServiceModel;
using DSARestService.ClientModels;

namespace DSAExternalService
{
    [ServiceContract]
    public interface ISelfUpdate
    {
        [OperationContract]
        IsLatestResult IsLatest();
    }
}
