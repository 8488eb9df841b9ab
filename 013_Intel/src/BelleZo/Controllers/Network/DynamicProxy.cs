using System;
using System.Net;

namespace BelleZo.Controllers.Network
{
    public class DynamicProxy : IWebProxy
    {
        public static IWebProxy Proxy { get { return WebRequest.GetSystemWebProxy(); } }

        public ICredentials Credentials
        {
            get { return Proxy.Credentials; }
            set { Proxy.Credentials = value; }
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
