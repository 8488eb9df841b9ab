/*
 * Internal exception type with the standard empty, message and message-plus-inner constructors. It
 * adds no fields or behavior of its own.
 */
using System;

namespace Intel.DSA.CommonCore.Models
{
    class OpenSubKeyFailedException : Exception
    {
        internal OpenSubKeyFailedException() { }
        internal OpenSubKeyFailedException(string message) : base(message) { }
        internal OpenSubKeyFailedException(string message, Exception inner) : base(message, inner) { }
    }
}
