/*
 * Common WCF response fields: Success flags the outcome, and Exception and AdditionalExceptions
 * carry error details when a call fails.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace DSAExternalService
{
    [DataContract]
    public class BaseResponse
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public ExceptionDetail Exception { get; set; }

        [DataMember] 
        public List<ExceptionDetail> AdditionalExceptions { get; set; }
    }
}
