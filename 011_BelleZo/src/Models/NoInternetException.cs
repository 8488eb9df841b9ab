/*
 * Exception type with no members of its own; its three constructors pass straight through to
 * Exception's default, message and message-plus-inner forms.
 */
using System;

namespace BelleZo.Models
{
    public class NoInternetException : Exception
    {
        public NoInternetException() : base()
        {

        }

        public NoInternetException(string message)
            : base(message)
        {

        }

        public NoInternetException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
