using System.ServiceModel;

namespace DSATray
{
    /// <summary>
    /// Control of the running tray.
    /// </summary>
    [ServiceContract]
    public interface ITrayControl
    {
        [OperationContract]
        void Stop();
    }
}
