/*
 * Outcome codes for bridge operations. NotImplemented is -1, so Success is 0 and the rest follow
 * in order.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DSABridge.Managed.Models
{
    public enum Result
    {
        NotImplemented = -1,
        Success,
        Error,
        ServiceNotFound,
        ServiceNotRunning,
        NoInternetConnection,
        RebootRequired,
        NoServicePort,
        SelfUpdating,
    }
}
