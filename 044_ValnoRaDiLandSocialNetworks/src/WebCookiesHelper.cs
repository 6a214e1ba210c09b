using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ValnoRa.DiLand.SocialNetworks
{
    /// <summary>
    /// Deletes the cookies the embedded browser (WinINet) keeps for an address, so the next login
    /// starts signed out.
    /// </summary>
    public static class WebCookiesHelper
    {
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool InternetGetCookie(string url, string cookieName, StringBuilder cookieData, ref int size);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool InternetSetCookie(string url, string cookieName, string cookieData);

        public static void DeleteAllCookie(Uri uri)
        {
            int size = 0;
            if (!InternetGetCookie(uri.AbsoluteUri, null, null, ref size) || size <= 0)
                return;
            var cookies = new StringBuilder(size);
            if (!InternetGetCookie(uri.AbsoluteUri, null, cookies, ref size))
                return;
            foreach (string cookie in cookies.ToString().Split(';'))
                InternetSetCookie(uri.AbsoluteUri, cookie.Split('=')[0].Trim(), "; expires=Thu, 01-Jan-1970 00:00:01 GMT");
        }
    }
}
