using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    // http://stackoverflow.com/a/7842311
    /// <summary>
    /// Own Webclient
    /// </summary>
    /// <seealso cref="System.Net.WebClient" />
    public class CookieWebClient : WebClient
    {
        /// <summary>
        /// Asks for HttpOnly cookies too, which the WinINet cookie store returns only when this
        /// flag is given.
        /// </summary>
        private const int InternetCookieHTTPonly = 0x00002000;
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string pchURL, string pchCookieName, StringBuilder pchCookieData, ref uint pcchCookieData, int flags, System.IntPtr reserved);

        /// <summary>
        /// Initializes a new instance of the <see cref="CookieWebClient"/> class.
        /// </summary>
        public CookieWebClient()
        {
            CookieContainer = new CookieContainer();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CookieWebClient"/> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public CookieWebClient(string uri)
        {
            // Only this constructor turns off the proxy; the parameterless one keeps the default.
            Proxy = null;
            CookieContainer = new CookieContainer();
            // Copies the WinINet cookies for this URL into the container, so this client's
            // requests carry the same session.
            string cookie = this.GetGlobalCookies(uri);
            if (cookie != null)
            {
                CookieContainer.SetCookies(new System.Uri(uri), cookie);
            }
        }

        /// <summary>
        /// Gets the cookie container.
        /// </summary>
        /// <value>
        /// The cookie container.
        /// </value>
        public CookieContainer CookieContainer { get; private set; }

        /// <summary>
        /// Returns a <see cref="T:System.Net.WebRequest"/> object for the specified resource.
        /// </summary>
        /// <param name="address">A <see cref="T:System.Uri"/> that identifies the resource to request.</param>
        /// <returns>
        /// A new <see cref="T:System.Net.WebRequest"/> object for the specified resource.
        /// </returns>
        protected override WebRequest GetWebRequest(System.Uri address)
        {
            // Requests that are not HTTP go out without the cookie container.
            var request = base.GetWebRequest(address) as HttpWebRequest;
            if (request == null)
                return base.GetWebRequest(address);
            request.CookieContainer = CookieContainer;
            return request;
        }

        /// <summary>
        /// Gets the global cookies.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns></returns>
        private string GetGlobalCookies(string uri)
        {
            // Buffer of 1024 chars, updated in place by the call. If the cookies do not fit, the
            // call fails and reports the size they need, so it is asked again with that size.
            uint datasize = 1024;
            StringBuilder cookieData = new StringBuilder((int)datasize);
            bool found = InternetGetCookieEx(uri, null, cookieData, ref datasize, InternetCookieHTTPonly, System.IntPtr.Zero);
            if (!found && datasize > cookieData.Capacity)
            {
                cookieData = new StringBuilder((int)datasize);
                found = InternetGetCookieEx(uri, null, cookieData, ref datasize, InternetCookieHTTPonly, System.IntPtr.Zero);
            }

            if (found && cookieData.Length > 0)
            {
                // WinINet gives "a=1; b=2", while SetCookies expects a comma-separated list like
                // "a=1, b=2".
                return cookieData.ToString().Replace(';', ',');
            }
            else
            {
                return null;
            }
        }
    }
}
