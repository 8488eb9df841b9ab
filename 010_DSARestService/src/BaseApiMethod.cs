/*
 * Base for parsed API calls: only derived classes set the properties, and Parameters starts as an
 * empty dictionary rather than null.
 */
using System;
using System.Collections.Generic;

namespace DSARestService
{
    public abstract class BaseApiMethod
    {
        public string HttpMethod { get; protected set; }
        public Version Version { get; protected set; }
        public string Method { get; protected set; }
        public Dictionary<string, string> Parameters { get; protected set; } = new Dictionary<string, string>();
        public bool FromIntegrationBridge { get; protected set; }

        protected BaseApiMethod() { }
    }
}
