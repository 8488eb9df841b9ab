/*
 * Wraps the operating system's proxy settings as an IWebProxy, fetching them afresh on each access
 * so later changes to the system proxy apply.
 */
using System;
using System.Net;

namespace BelleZo.Controllers.Network
{
    public class DynamicProxy : IWebProxy
    {
        public static IWebProxy Proxy { get { return WebRequest.GetSystemWebProxy(); } }

        private ICredentials credentials;

        public ICredentials Credentials
        {
            // A credential set here wins; if none is set, the system proxy's current credentials
            // are used.
            get { return credentials ?? Proxy.Credentials; }
            set { credentials = value; }
        }

        public Uri GetProxy(Uri destination)
        {
            return Proxy.GetProxy(destination);
        }

        public bool IsBypassed(Uri host)
        {
            return Proxy.IsBypassed(host);
        }
    }
}
