/*
 * Enumerates two SSD firmware configuration types: Imas and Solidigm.
 */
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models
{
    public enum SsdFirmwareConfigurationType
    {
        Imas,
        Solidigm
    }
}
