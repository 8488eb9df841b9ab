/*
 * Represents one API session. Each instance gets a random 64-bit id from a cryptographic generator
 * and records its UTC creation time, which SessionsContainer compares against its timeout when
 * purging.
 */
using System;
using System.Security.Cryptography;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;

namespace DSARestService
{
    public class ApiSession
    {
        public ulong Id { get; }
        public DateTime Timestamp { get; }
        public SessionData SessionData { get; set; }
       
        public uint ApiCallTelemetrySessionId { get; set; }

        public ApiSession()
        {
            Id = GenerateSessionId();
            Timestamp = DateTime.UtcNow;
        }

        private static ulong GenerateSessionId()
        {
            using (var provider = new RNGCryptoServiceProvider())
            {
                var data = new byte[sizeof (ulong)];
                provider.GetBytes(data);
                // The eight random bytes are read as a ulong, so any value in the full range can
                // come out.
                return BitConverter.ToUInt64(data, 0);
            }
        }
    }
}
