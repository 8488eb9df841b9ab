using System.IO;
using System.Runtime.Serialization.Json;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Holds the policy that the service has read; the analyzer tasks read their settings from it.
    /// </summary>
    public class PolicyManager
    {
        private static readonly PolicyManager _instance = new PolicyManager();

        public static PolicyManager Instance { get { return _instance; } }

        /// <summary>
        /// The policy read last; null until one is read.
        /// </summary>
        public PolicyContent Policy { get; private set; }

        private PolicyManager()
        {
        }

        /// <summary>
        /// Reads a policy file (JSON) and makes it the current policy.
        /// </summary>
        public PolicyContent Load(string policyFile)
        {
            using (var stream = File.OpenRead(policyFile))
            {
                Policy = (PolicyContent)new DataContractJsonSerializer(typeof(PolicyContent)).ReadObject(stream);
            }
            return Policy;
        }
    }
}
