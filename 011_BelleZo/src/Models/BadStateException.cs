/*
 * An exception that carries a SessionState given to each constructor, which GetState returns so a
 * catch block can see the state it was raised with.
 */
using System;

namespace BelleZo.Models
{
    public class BadStateException: Exception
    {
        private readonly SessionState _state;

        public BadStateException(SessionState state)
        {
            _state = state;
            
        }
        public BadStateException(string message, SessionState state)
            : base(message)
        {
            _state = state;
        }

        public BadStateException(string message, System.Exception inner, SessionState state)
            : base(message, inner)
        {
            _state = state;
        }


        /// <summary>
        /// The field is readonly, so this returns the value passed at construction.
        /// </summary>
        public SessionState GetState()
        {
            return _state;
        }



    }
}
