/*
 * Detection outcome for WCF clients: inherits the success and error fields from BaseResponse and
 * adds a session id, an inventory node and the device list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using DSARestService.ClientModels;
using BelleZo.Models;

namespace DSAExternalService
{
    [DataContract]
    public class DetectionResult : BaseResponse
    {
        [DataMember]
        public ulong SessionId { get; set; }

        [DataMember]
        public SystemInventoryNode Inventory { get; set; }

        [DataMember]
        public List<ClientModels.Device> Devices { get; set; }
    }
}
