/*
 * WebClient that applies its own timeout to every request it creates: 300000 ms (five minutes)
 * unless another value is given.
 */
using System;
using System.Net;

namespace Synotec.Mobile.Utils
{
    public class WebDownload : WebClient
    {
        private int _timeout;

        public int Timeout
        {
            get => _timeout;
            set => _timeout = value;
        }

        public WebDownload() : base()
        {
            this._timeout = 300000;
        }

        public WebDownload(int timeout) : base()
        {
            this._timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address) as HttpWebRequest;
            // Creates a fresh cookie container for each request, so cookies are not carried
            // between requests.
            request.CookieContainer = new CookieContainer();
            request.Timeout = _timeout;
            return request;
        }
    }
}
