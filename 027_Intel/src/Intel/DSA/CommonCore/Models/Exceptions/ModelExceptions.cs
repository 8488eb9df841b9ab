#pragma warning disable 1591
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions
{
    /// <summary>
    /// The internal exceptions here can only be named by type inside this assembly. Of this file's
    /// types, callers elsewhere see only FileNotSafeException and DirectoryNotSafeException.
    /// </summary>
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
    /// File is not safe for DSA to use.
    /// </summary>
    public class FileNotSafeException : Exception
    {
        /// <summary>
        /// Creates new instance 
        /// </summary>
        public FileNotSafeException() : base() { }
        /// <summary>
        /// Creates new instance with message
        /// </summary>
        /// <param name="message"></param>
        public FileNotSafeException(string message) : base(message) { }
        /// <summary>
        /// Creates new instance with message and inner exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public FileNotSafeException(string message, Exception inner) : base(message, inner) { }
    }
    /// <summary>
    /// Directorys is not safe for DSA to use.
    /// </summary>
    public class DirectoryNotSafeException : Exception
    {
        /// <summary>
        /// Creates new instance 
        /// </summary>
        public DirectoryNotSafeException() : base() { }
        /// <summary>
        /// Creates new instance with message
        /// </summary>
        /// <param name="message"></param>
        public DirectoryNotSafeException(string message) : base(message) { }
        /// <summary>
        /// Creates new instance with message and inner exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public DirectoryNotSafeException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Has no constructor taking an inner exception, unlike the others here.
    /// </summary>
    internal class RunningInstallersException : Exception
    {
        internal RunningInstallersException() : base() { }
        internal RunningInstallersException(string message) : base(message) { }
    }
    internal class RunInstallException : Exception
    {
        /// <summary>
        /// The message is null, so Exception falls back to its default text. The cause is only in
        /// InnerException.
        /// </summary>
        internal RunInstallException(Exception innerException) : base(null, innerException) { }
    }
    /// <summary>
    /// Its constructors are public, but the type itself is internal, so it is only reachable inside
    /// this assembly.
    /// </summary>
    internal class NewMutexTimeoutException : Exception
    {
        public NewMutexTimeoutException() : base() { }
        public NewMutexTimeoutException(string message) : base(message) { }
        public NewMutexTimeoutException(string message, Exception inner) : base(message, inner) { }
    }
}
#pragma warning restore 1591
