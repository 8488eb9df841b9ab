using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Security.Cryptography;

namespace Intel.DSA.CommonCore.Remoting.Inspection
{
    /// <summary>
    /// Identifies downloaded payloads (data bundles): a payload's id is the SHA-256 of its content, lower-case hex,
    /// so the same content has the same id wherever it was downloaded from.
    /// </summary>
    public class PayloadUpdateController
    {
        private readonly ILogging _logging;
        private readonly ITelemetry _telemetry;

        public PayloadUpdateController(ILogging logging, ITelemetry telemetry)
        {
            _logging = logging;
            _telemetry = telemetry;
        }

        public string GetPayloadId(byte[] payload)
        {
            using (var sha256 = SHA256.Create())
            {
                string payloadId = BitConverter.ToString(sha256.ComputeHash(payload)).Replace("-", string.Empty).ToLowerInvariant();
                _logging.TraceInformation($"Payload id: {payloadId}", GetType(), nameof(GetPayloadId));
                return payloadId;
            }
        }
    }
}
