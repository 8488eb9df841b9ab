/*
 * Declares four exception types that add nothing to Exception beyond the usual three constructors,
 * so callers can catch each failure kind by type. The first two are internal, hidden from other
 * assemblies by default.
 */
using System;
using System.Resources;
using System.Security;
using System.ServiceModel.Channels;
using System.ServiceProcess;

namespace Intel.DSA.CommonCore.Models
{
    internal class UnsupportedRegistryValueKindException : Exception
    {
        internal UnsupportedRegistryValueKindException() : base() { }
        internal UnsupportedRegistryValueKindException(string message) : base(message) { }
        internal UnsupportedRegistryValueKindException(string message, Exception inner) : base(message, inner) { }
    }

    internal class OpenSubKeyFailedException : Exception
    {
        internal OpenSubKeyFailedException() : base() { }
        internal OpenSubKeyFailedException(string message) : base(message) { }
        internal OpenSubKeyFailedException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The types from here on are public, so code in other assemblies can throw and catch them.
    /// </summary>
    public class FileNotSafeException: Exception
    {
        public FileNotSafeException() : base() { }
        public FileNotSafeException(string message) : base(message) { }
        public FileNotSafeException(string message, Exception inner) : base(message, inner) { }
    }

    public class DirectoryNotSafeException: Exception
    {
        public DirectoryNotSafeException() : base() { }
        public DirectoryNotSafeException(string message) : base(message) { }
        public DirectoryNotSafeException(string message, Exception inner) : base(message, inner) { }
    }
}
