using System.ServiceModel;

namespace DSATray
{
    /// <summary>
    /// What the settings need from the tray, which runs as the user.
    /// </summary>
    [ServiceContract]
    public interface ISettingsSupport
    {
        [OperationContract]
        void OpenFolderDialog();

        [OperationContract]
        int UpdateLanguage();

        [OperationContract]
        void RestartLogging();
    }
}
