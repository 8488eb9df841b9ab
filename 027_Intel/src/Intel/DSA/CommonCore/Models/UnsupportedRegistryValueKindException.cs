/*
 * Internal exception type whose empty, message and message-with-inner constructors are all
 * internal, so only code in the same assembly can create it. It adds no members.
 */
using System;
using System.Security.Permissions;

namespace Intel.DSA.CommonCore.Models
{
    class UnsupportedRegistryValueKindException : Exception
    {
        internal UnsupportedRegistryValueKindException() { }
        internal UnsupportedRegistryValueKindException(string message) : base(message) { }
        internal UnsupportedRegistryValueKindException(string message, Exception inner) : base(message, inner) { }
    }
}
