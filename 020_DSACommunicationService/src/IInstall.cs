using System.ServiceModel;
using BelleZo.WcfModels;

namespace DSACommunicationService
{
    /// <summary>
    /// What the service helper asks of the service to install an update.
    /// </summary>
    [ServiceContract]
    public interface IInstall
    {
        [OperationContract]
        InstallDetail GetInstallDetail(int updateId);
    }
}
