/*
 * Helpers for the WPF WebBrowser control and the WinINet and urlmon layers beneath it. P/Invoke
 * declarations cover the URL cache, session options and ending the browser session. ClearCache
 * walks the cache groups and then the cache entries, deleting as it goes. HideJavaScriptError and
 * SuppressNewWindows reach the underlying browser object through the document's
 * IOleServiceProvider, then set its Silent property late-bound or hook its NewWindow event.
 * ToWebBrowserUrl rewrites file URIs into a loopback share form.
 */
using System;
using System.Reflection;
using mshtml;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ValnoRa.Base.Utils
{
    public static class WebBrowserUtils
    {        
        [DllImport("wininet", EntryPoint = "DeleteUrlCacheEntryA", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);        

        [DllImport("wininet", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheGroup(Int64 GroupId, Int32 dwFlags, IntPtr lpReserved);        

        /// <summary>
        /// Called with a null buffer and a size of zero, this call reports the needed buffer size
        /// through the ref argument; ClearCache uses that two-step pattern.
        /// </summary>
        [DllImport("wininet", EntryPoint = "FindFirstUrlCacheEntryA", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheEntry([MarshalAs(UnmanagedType.LPTStr)]string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);        

        [DllImport("wininet", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheGroup(Int32 dwFlags, Int32 dwFilter, IntPtr lpSearchCondition, Int32 dwSearchCondition, ref long lpGroupId, IntPtr lpReserved);        

        [DllImport("wininet", EntryPoint = "FindNextUrlCacheEntryA", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheEntry(IntPtr hFind, IntPtr lpNextCacheEntryInfo, ref int lpdwNextCacheEntryInfoBufferSize);        

        [DllImport("wininet", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheGroup(IntPtr hFind, ref long lpGroupId, IntPtr lpReserved);

        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        interface IOleServiceProvider
        {             
            /// <summary>
            /// PreserveSig makes QueryService return its HRESULT instead of throwing; callers
            /// ignore the HRESULT and test the out object for null instead.
            /// </summary>
            [PreserveSig]
            int QueryService
            ([In] ref Guid guidService,
            [In] ref Guid riid,
            [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);            
        }
                
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        private interface UCOMIServiceProvider
        {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            Object QueryService(ref Guid guidService, ref Guid riid);
        }
        /// <summary>
        /// Explicit layout of the ANSI cache entry record, 80 bytes in all. Each IntPtr field sits
        /// four bytes after the previous field, so the offsets hold only where pointers are four
        /// bytes wide, as in a 32-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 80)]
        public struct INTERNET_CACHE_ENTRY_INFOA
        {
            [FieldOffset(0)]
            public uint dwStructSize;

            [FieldOffset(4)]
            public IntPtr lpszSourceUrlName;

            [FieldOffset(8)]
            public IntPtr lpszLocalFileName;

            [FieldOffset(12)]
            public uint CacheEntryType;

            [FieldOffset(16)]
            public uint dwUseCount;

            [FieldOffset(20)]
            public uint dwHitRate;

            [FieldOffset(24)]
            public uint dwSizeLow;

            [FieldOffset(28)]
            public uint dwSizeHigh;

            [FieldOffset(32)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;

            [FieldOffset(40)]
            public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;

            [FieldOffset(48)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;

            [FieldOffset(56)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;

            [FieldOffset(64)]
            public IntPtr lpHeaderInfo;

            [FieldOffset(68)]
            public uint dwHeaderInfoSize;

            [FieldOffset(72)]
            public IntPtr lpszFileExtension;

            [FieldOffset(76)]
            public uint dwReserved;

            /// <summary>
            /// dwReserved and dwExemptDelta share offset 76 like a C union; both names read the
            /// same four bytes.
            /// </summary>
            [FieldOffset(76)]
            public uint dwExemptDelta;
        }

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        public static class UserAgents
        {
            public const string InternetExplorer9 = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)";            
        }

        /// <summary>
        /// Passes the string to urlmon's process-wide session options, with its character count as
        /// the buffer length; the returned HRESULT is ignored. A null userAgent throws at Length
        /// before the native call.
        /// </summary>
        public static void ChangeUserAgent(string userAgent)
        {
            UrlMkSetSessionOption(0x10000001, userAgent, userAgent.Length, 0);
        }


        /// <summary>
        /// The Document must be an HTMLDocumentClass from the mshtml interop; otherwise doc is null
        /// and the first member access throws. Each input whose type attribute reads "text" gets an
        /// empty value attribute, and other inputs are left as they are.
        /// </summary>
        public static void ClearAllTextBox(WebBrowser myBrowser)
        {
            // It requires a reference to the COM library "Microsoft HTML 
            // Object library"
            HTMLDocumentClass doc = myBrowser.Document as HTMLDocumentClass;

            IHTMLElement head = ((IHTMLElementCollection)doc.all.tags("head"))
                .item(null, 0) as IHTMLElement;

            foreach (IHTMLElement element in doc.getElementsByTagName("input"))
            {
                object type = element.getAttribute("type", 0);
                if (type != null && type.ToString() == "text")
                {                    
                    element.setAttribute("value", string.Empty, 1);                    
                }                
            }
        }

        /// <summary>
        /// Works in two passes. The first deletes every cache group that
        /// FindFirst/FindNextUrlCacheGroup reports. The second reads cache entries into an
        /// unmanaged buffer and deletes each one by its source URL. Failures show only in return
        /// values and Marshal.GetLastWin32Error, which is read right after each call.
        /// </summary>
        public static void ClearCache()
        {
            Int64 GroupId = 0;
            int CacheEntryInfoBufferSize = 0;
            int FirstCacheEntryInfoBufferSize = 0;
            int NextCacheEntryInfoBufferSize = 0;
            IntPtr FirstCacheEntryInfo = IntPtr.Zero;
            INTERNET_CACHE_ENTRY_INFOA InternetCacheEntry;
            IntPtr Enumerator = IntPtr.Zero;
            bool Next = true;

            Enumerator = FindFirstUrlCacheGroup(0, 0, IntPtr.Zero, 0, ref GroupId, IntPtr.Zero);
            int lastErrorNo = Marshal.GetLastWin32Error();
            // With no group enumerator and last error 259, the method returns before either pass,
            // so no entries are deleted either.
            if ((Enumerator == IntPtr.Zero) && (259 == lastErrorNo))
            {
                return;
            }
            // Each pass deletes the current group with flag 2. The cursor moves on unless the
            // delete failed with last error 2, and the loop ends once the last error is 259 or 2.
            do
            {
                Next = DeleteUrlCacheGroup(GroupId, 2, IntPtr.Zero);
                lastErrorNo = Marshal.GetLastWin32Error();
                if (Next || (lastErrorNo != 2))
                {
                    Next = FindNextUrlCacheGroup(Enumerator, ref GroupId, IntPtr.Zero);
                    lastErrorNo = Marshal.GetLastWin32Error();
                }

            } while ((259 != lastErrorNo) && (2 != lastErrorNo));

            // Size probe: a size that is still zero after this call means there is nothing to
            // read, and the method returns.
            Enumerator = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref FirstCacheEntryInfoBufferSize);
            lastErrorNo = Marshal.GetLastWin32Error();
            if ((Enumerator != IntPtr.Zero) && (259 == lastErrorNo)) return;
            if (FirstCacheEntryInfoBufferSize == 0) return;

            CacheEntryInfoBufferSize = FirstCacheEntryInfoBufferSize;
            // The buffer belongs to this method and is freed after the loop. ReAllocHGlobal may
            // move it, which is why FirstCacheEntryInfo is reassigned from its result.
            FirstCacheEntryInfo = Marshal.AllocHGlobal(CacheEntryInfoBufferSize);
            Enumerator = FindFirstUrlCacheEntry(null, FirstCacheEntryInfo, ref FirstCacheEntryInfoBufferSize);
            while (true)
            {
                InternetCacheEntry = (INTERNET_CACHE_ENTRY_INFOA)Marshal.PtrToStructure(FirstCacheEntryInfo, typeof(INTERNET_CACHE_ENTRY_INFOA));
                lastErrorNo = Marshal.GetLastWin32Error();
                if (259 == lastErrorNo) break;
                NextCacheEntryInfoBufferSize = CacheEntryInfoBufferSize;

                Next = DeleteUrlCacheEntry(InternetCacheEntry.lpszSourceUrlName);

                // FindNext runs only when the delete returned false. After a successful delete,
                // the same buffer is read again on the next pass and its URL is passed to delete
                // once more.
                if (!Next) Next = FindNextUrlCacheEntry(Enumerator, FirstCacheEntryInfo, ref NextCacheEntryInfoBufferSize);
                lastErrorNo = Marshal.GetLastWin32Error();

                if (!Next && (259 == lastErrorNo)) break;

                // A failed FindNext that reports more than the current capacity grows the buffer
                // to the reported size and retries. For example, a capacity of 1024 and a reported
                // need of 2048 reallocate to 2048; CacheEntryInfoBufferSize then holds the new
                // capacity.
                if (!Next)
                    if (NextCacheEntryInfoBufferSize > CacheEntryInfoBufferSize)
                    {
                        CacheEntryInfoBufferSize = NextCacheEntryInfoBufferSize;
                        FirstCacheEntryInfo = Marshal.ReAllocHGlobal(FirstCacheEntryInfo, (IntPtr)CacheEntryInfoBufferSize);
                        Next = FindNextUrlCacheEntry(Enumerator, FirstCacheEntryInfo, ref NextCacheEntryInfoBufferSize);
                    }
            }
            Marshal.FreeHGlobal(FirstCacheEntryInfo);        
        }

        public static void EndBrowserSession()
        {
            // The option is sent with a null internet handle and no buffer, so it targets no
            // particular connection; the result is ignored.
            InternetSetOption(IntPtr.Zero, WebBrowserUtils.INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }

        /// <summary>
        /// Does nothing for a null browser, or when Document is not an IOleServiceProvider, for
        /// example null before any page has loaded. Otherwise it queries the document for the
        /// hosting browser and sets Silent to true through late-bound IDispatch, which keeps script
        /// error dialogs from showing.
        /// </summary>
        public static void HideJavaScriptError(WebBrowser myBrowser)
        {            
            if (myBrowser != null)
            {                
                object oObject = myBrowser.Document;
                if (oObject is IOleServiceProvider)
                {                    
                    Guid guidIWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                    Guid guidIWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");
                    object oWebBrowser;
                    ((WebBrowserUtils.IOleServiceProvider)oObject).QueryService(ref guidIWebBrowserApp, ref guidIWebBrowser2, out oWebBrowser);
                    if (oWebBrowser != null)
                    {                        
                        oWebBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, oWebBrowser,
                        new object[] { true });                        
                    }
                }            
            }                
        }

        /// <summary>
        /// Handles the browser's NewWindow event (DWebBrowserEvents, DISPID 107) so links that ask
        /// for a new window open none.
        /// </summary>
        public static void SuppressNewWindows(WebBrowser myBrowser)
        {
            if (myBrowser != null && myBrowser.Document is IOleServiceProvider)
            {
                Guid guidIWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid guidIWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");
                object oWebBrowser;
                ((WebBrowserUtils.IOleServiceProvider)myBrowser.Document).QueryService(ref guidIWebBrowserApp, ref guidIWebBrowser2, out oWebBrowser);
                if (oWebBrowser != null)
                {
                    // Attaches OnWebBrowserNewWindow to the COM event source for the given
                    // interface id at dispatch id 107; each call adds one more handler.
                    ComEventsHelper.Combine(oWebBrowser, new Guid("EAB22AC2-30C1-11CF-A7EB-0000C05BAE0B"), 107, new NewWindowEventHandler(OnWebBrowserNewWindow));
                }
            }
        }

        /// <summary>
        /// Parameters must follow the event's argument order, with ref where the event passes by
        /// reference, so that Processed is written back to the browser.
        /// </summary>
        private delegate void NewWindowEventHandler(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref Boolean Processed);

        private static void OnWebBrowserNewWindow(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref Boolean Processed)
        {            
            Processed = true; // To prevent default IE behaviour of open new window according to the link's target parameter
        }

        public static string ToWebBrowserUrl(Uri uri)
        {
            if (uri.IsFile)
            {
                string absolutePath = uri.AbsolutePath;

                return "file://127.0.0.1/" + absolutePath.Replace(":", "$");
            }
            else
                return uri.AbsoluteUri;
        }
    }
}
