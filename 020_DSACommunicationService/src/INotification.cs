using System.ServiceModel;
using BelleZo.Models;
using BelleZo.WcfModels;

namespace DSACommunicationService
{
    /// <summary>
    /// What the tray asks of the service for its notifications.
    /// </summary>
    [ServiceContract]
    public interface INotification
    {
        [OperationContract]
        AutoDetectDetails GetLastScanDetails();

        [OperationContract]
        void AddEventNotification(EventNotificationTypes notificationType);
    }
}
