/*
 * An exception for when a reboot is required; each constructor hands its message and inner
 * exception to System.Exception.
 */
using Intel.DSA.CommonCore.Models;
using System;
namespace BelleZo.Models
{
    public class RebootRequiredException : Exception
    {
        public RebootRequiredException() { }

        public RebootRequiredException(string message, SessionState state) : base(message) { }

        public RebootRequiredException(string message, Exception inner, SessionState state)
            : base(message, inner) { }
    }
}
