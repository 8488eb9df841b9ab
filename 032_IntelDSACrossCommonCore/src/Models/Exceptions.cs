/*
 * Defines three exception types with no added state; each only forwards the usual message and
 * inner-exception constructors to Exception, so callers tell failures apart by type alone.
 */
using System;

namespace Intel.DSA.CrossCommonCore.Models
{
    public class NoInternetException : Exception
    {
        public NoInternetException()
        {

        }
        public NoInternetException(string message) : base(message)
        {

        }
        public NoInternetException(string message, Exception inner) : base(message, inner)
        {

        }
    }

    /// <summary>
    /// NetworkHelpers passes the missing header's name as the message, with the caught
    /// InvalidOperationException as inner when there was one.
    /// </summary>
    public class MissingHeaderException : Exception
    {
        public MissingHeaderException()
        {

        }
        public MissingHeaderException(string message) : base(message)
        {

        }
        public MissingHeaderException(string message, Exception inner) : base(message, inner)
        {

        }
    }

    public class NetworkRequestForbiddenException : Exception
    {
        public NetworkRequestForbiddenException()
        {

        }
        public NetworkRequestForbiddenException(string message) : base(message)
        {

        }
        public NetworkRequestForbiddenException(string message, Exception inner) : base(message, inner)
        {

        }
    }
}
