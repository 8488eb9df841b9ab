using System.ServiceModel;

namespace DSAExternalService
{
    /// <summary>
    /// The service's external API in one endpoint, as DSAExternalServiceProxy.IExternal calls it.
    /// </summary>
    [ServiceContract]
    public interface IExternal : IDetection, IDownload, IInstall, ISelfUpdate
    {
    }
}
