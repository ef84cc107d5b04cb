/*
 * WebClient subclass that applies a configurable per-request timeout, in milliseconds, to every
 * request it creates.
 */
using System;
using System.Net;

namespace wottinystats
{
    public class ExtendedWebClient : WebClient
    {
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            if (result != null)
            {
                // Copies the current Timeout onto each new request, so changing the property
                // affects later downloads too.
                result.Timeout = Timeout;
            }

            return result;
        }

        public ExtendedWebClient()
        {
            this.Timeout = 100000;
        }

        public ExtendedWebClient(int pTimeOut)
        {
            this.Timeout = pTimeOut;
        }
    }
}
