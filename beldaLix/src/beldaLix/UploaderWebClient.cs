/*
 * A WebClient subclass that applies a millisecond Timeout to each request it creates, so changing
 * Timeout affects only later requests.
 */
using System.Net;

namespace beldaLix
{
    /// <summary>
    /// Adds a timeout value in milliseconds, 45000 by default.
    /// </summary>
    public class UploaderWebClient : WebClient
    {
        public int Timeout { get; set; }

        public UploaderWebClient()
        {
            this.Timeout = 45000;
        }

        public UploaderWebClient(int timeout)
        {
            this.Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(System.Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = this.Timeout;
            return request;
        }
    }
}
