using Intel.DSA.CommonCore.Models;

namespace BelleZo.Models
{
    /// <summary>
    /// A query of SystemGather.xml (NameQuery or ValueQuery) that gives the name or the value of a node.
    /// </summary>
    public class SystemGatherQuery
    {
        public SystemGatherQueryType Type;
        public string ResourceKey;
        public string WmiProperties;
        public string WmiProperty;
        public WmiDriverProperty WmiDriverProperty;
        public string RegistryKey;
        public string RegistryValue;
        public string Format;
        public SystemGatherQueryValueConversionType Conversion;
        public string DefaultResourceKey;

        /// <summary>
        /// Returns a copy of this query.
        /// </summary>
        public SystemGatherQuery DeepCopy()
        {
            return (SystemGatherQuery)MemberwiseClone();
        }
    }
}
