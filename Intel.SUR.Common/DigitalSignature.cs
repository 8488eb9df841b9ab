using System;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.Authenticode;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Authenticode check of the analyzer task assemblies before the service loads them.
    /// </summary>
    public static class DigitalSignature
    {
        private const string ExpectedSigner = "Intel Corporation";
        private const int HashMismatch = 2; // AuthenticodeDeformatter.Reason: the file is not the one that was signed

        /// <summary>
        /// True when the file carries an Authenticode signature by Intel whose certificate chain is valid and whose
        /// hash is the file's own.
        /// </summary>
        public static bool GetSignerInfo(string filePath, SvcLogger logger)
        {
            try
            {
                if (new AuthenticodeDeformatter(filePath).Reason == HashMismatch)
                {
                    logger.Log(SvcLogger.LogLevel.Warning, filePath + " is not the file its signature was made for");
                    return false;
                }
                var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                bool chainValid = new X509Chain().Build(signer);
                logger.Log(SvcLogger.LogLevel.Verbose, "Signer of " + filePath + ": " + signer.Subject + ", chain valid: " + chainValid);
                return chainValid && signer.Subject.Contains(ExpectedSigner);
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Warning, "No valid signature on " + filePath + ": " + ex.Message);
                return false;
            }
        }
    }
}
