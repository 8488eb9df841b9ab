/*
 * WCF detection contract: both operations take a language and a country and return a
 * DetectionResult.
 */
using System.ServiceModel;

namespace DSAExternalService
{
    [ServiceContract]
    public interface IDetection
    {
        [OperationContract]
        DetectionResult GetProductsAndDownloads(string language, string country);

        [OperationContract]
        DetectionResult GetDownloads(string language, string country);
    }
}
