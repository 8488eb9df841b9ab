using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>An exception representing a value that is null in Dsa.</summary>
    public class NullDsaVersionException : Exception
    {
        /// <inheritdoc />
        public NullDsaVersionException()
            : base(string.Empty)
        {
        }

        /// <inheritdoc />
        public NullDsaVersionException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public NullDsaVersionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>An exception representing a warning that Dsa is already the latest version.</summary>
    public class IsLatestWarning : Exception
    {
        /// <inheritdoc />
        public IsLatestWarning()
            : base(string.Empty)
        {
        }

        /// <inheritdoc />
        public IsLatestWarning(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public IsLatestWarning(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
