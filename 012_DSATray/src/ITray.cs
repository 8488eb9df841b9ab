using System.ServiceModel;

namespace DSATray
{
    /// <summary>
    /// The tray's endpoint, as DSATrayCommunicationServiceProxy.ITray calls it.
    /// </summary>
    [ServiceContract]
    public interface ITray : ITrayControl, ISettingsSupport
    {
    }
}
