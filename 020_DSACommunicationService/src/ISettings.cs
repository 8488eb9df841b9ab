using System.ServiceModel;
using BelleZo.Models;

namespace DSACommunicationService
{
    /// <summary>
    /// What the tray, which runs as the user, hands to the service's settings.
    /// </summary>
    [ServiceContract]
    public interface ISettings
    {
        [OperationContract]
        void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder);

        [OperationContract]
        void SetSystemDefaultLanguage(string currentCultureName);
    }
}
