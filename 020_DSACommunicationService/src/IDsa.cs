using System.ServiceModel;

namespace DSACommunicationService
{
    /// <summary>
    /// The service's endpoint, as DSACommunicationServiceProxy.IDsa calls it.
    /// </summary>
    [ServiceContract]
    public interface IDsa : IInstall, INotification, ISettings
    {
    }
}
