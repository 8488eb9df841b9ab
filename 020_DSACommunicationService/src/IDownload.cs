using System.ServiceModel;

namespace DSACommunicationService
{
    /// <summary>
    /// This is the Interface for Download
    /// The interface provides only one method
    /// </summary>
    [ServiceContract]
    public interface IDownload
    {
        /// <summary>
        /// This method is candidate to allow a user to set a downloads directory
        /// </summary>
        /// <param name="userDownloadsDirectory">The user downloads directory</param>
        [OperationContract]
        void SetUserDownloadsDirectory(string userDownloadsDirectory);
    }
}
