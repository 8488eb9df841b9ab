/*
 * Captures the thread's last Win32 error code at construction. That code can be read back or
 * turned into an Exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace BelleZo.Interop
{
    public partial class Error : IDisposable
    {
        private uint _last_error;

        /// <summary>
        /// Construct this right after the failing call, because any call in between can overwrite
        /// the last error.
        /// </summary>
        public Error()
        {
            _last_error = GetLastError();
        }

        public uint GetErrorCode()
        {
            return _last_error;
        }

        public void ThrowAsException()
        {
            throw ToException();
        }

        public Exception ToException()
        {
            // The message is the numeric code, a colon, then the text GetErrorMessage returns.
            return new Exception($"{_last_error}: { GetErrorMessage()}");
        }

        /// <summary>
        /// Empty, so disposing releases nothing.
        /// </summary>
        private void Cleanup()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
