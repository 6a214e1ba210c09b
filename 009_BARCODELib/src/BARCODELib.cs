/*
 * Lets managed code drive a COM barcode control and receive its six events. BarcodeClass binds to
 * the COM class, and its extern members reach native code by dispatch ID. Events come back through
 * a connection point. Each add_ method on _DBarcodeEvents_EventProvider creates a new
 * _DBarcodeEvents_SinkHelper, advises it, records the returned cookie and one delegate on it, and
 * keeps it in a list. The matching remove_ method unadvises the first sink holding an equal
 * delegate. The connection point is looked up on the first add and released when a removal empties
 * the list, and all add and remove calls lock on the provider.
 */
namespace BARCODELib {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Collections;

    /// <summary>
    /// Receives calls on the outgoing event interface and forwards each one to a managed delegate.
    /// A sink is advised for the whole interface, but an add_ method sets only one delegate field
    /// on it. So each sink forwards one event kind, and its null checks make it ignore the other
    /// five.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DBarcodeEvents_SinkHelper : _DBarcodeEvents {
        /// <summary>
        /// These fields are public so the provider can set one of them after Advise. Each stays
        /// null unless the matching add_ method assigned it.
        /// </summary>
        public _DBarcodeEvents_TypeChangeEventHandler m_TypeChangeDelegate = null;
        public _DBarcodeEvents_TextChangeEventHandler m_TextChangeDelegate = null;
        public _DBarcodeEvents_ClickInEventHandler m_ClickInDelegate = null;
        public _DBarcodeEvents_AutoTypeChangeEventHandler m_AutoTypeChangeDelegate = null;
        public _DBarcodeEvents_ShowTextChangeEventHandler m_ShowTextChangeDelegate = null;
        public _DBarcodeEvents_PrintFixChangeEventHandler m_PrintFixChangeDelegate = null;
        /// <summary>
        /// The null check is needed because this sink can receive every event kind while holding
        /// only one delegate. Without it, a sink created for TextChange would throw
        /// NullReferenceException when TypeChange arrives.
        /// </summary>
        public void TypeChange(int a) {
            if(m_TypeChangeDelegate != null)
                m_TypeChangeDelegate(a);
        }
        public void TextChange(String a) {
            if(m_TextChangeDelegate != null)
                m_TextChangeDelegate(a);
        }
        /// <summary>
        /// Passes both integers to the ClickIn handler unchanged and in the same order.
        /// </summary>
        public void ClickIn(int a, int b) {
            if(m_ClickInDelegate != null)
                m_ClickInDelegate(a, b);
        }
        public void AutoTypeChange(int a) {
            if(m_AutoTypeChangeDelegate != null)
                m_AutoTypeChangeDelegate(a);
        }
        public void ShowTextChange(int a) {
            if(m_ShowTextChangeDelegate != null)
                m_ShowTextChangeDelegate(a);
        }
        public void PrintFixChange(int a) {
            if(m_PrintFixChangeDelegate != null)
                m_PrintFixChangeDelegate(a);
        }
        /// <summary>
        /// Holds the cookie returned by IConnectionPoint.Advise for this sink; the remove_ methods
        /// hand it to Unadvise, so it is set before the sink joins the provider's list.
        /// </summary>
        public int m_dwCookie = 0;
        /// <summary>
        /// The constructor is internal, so only code in this assembly, such as the add_ methods,
        /// can create sinks.
        /// </summary>
        internal _DBarcodeEvents_SinkHelper() {
        }
    }
    internal sealed partial class _DBarcodeEvents_EventProvider : _DBarcodeEvents_Event, IDisposable {
        /// <summary>
        /// Looks up the connection point on the container and starts an empty sink list. An add_
        /// method calls it under the lock whenever m_ConnectionPoint is null: at the first add, and
        /// again after the last sink was removed.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmpConnectionPoint = null;
            // Interface ID passed to FindConnectionPoint. The sinks later advised on the returned
            // connection point are _DBarcodeEvents_SinkHelper instances, so this ID has to name
            // that interface.
            Guid tmpIID = new Guid(0x0BFA85A3, 0xF9B8, 0x11CF, 0x89, 0x39, 0x44, 0x45, 0x53, 0x54, 0, 0);
            // A failure HRESULT here surfaces as an exception. In that case m_ConnectionPoint
            // stays null, no list is created, and the calling add_ method propagates the
            // exception.
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint) tmpConnectionPoint;
            // A new list is made on each Init, so a restart after the last removal begins empty.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Cast from the constructor argument and kept for the provider's lifetime, so Init can run
        /// again after the connection point has been released.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer = null;
        /// <summary>
        /// Sinks currently advised, in the order they were added. It is null before the first add
        /// and after the last removal, which each remove_ method checks first.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers = null;
        /// <summary>
        /// Null means no connection point is held; the add_ methods take that as the signal to call
        /// Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint = null;

	/// <summary>
	/// Each call advises a new sink, even for a delegate already added. Adding the same handler
	/// twice gives two sinks, two cookies and two calls per event, and each remove_ call undoes
	/// only one of them.
	/// </summary>
	public void add_TypeChange(_DBarcodeEvents_TypeChangeEventHandler d) {
            // Locking on the provider keeps Init, Advise and the list update from interleaving
            // with another add, or with a remove that may release the connection point.
            lock(this) {
                if(m_ConnectionPoint == null)
                    Init();
                _DBarcodeEvents_SinkHelper sink = new _DBarcodeEvents_SinkHelper();
                int cookie = 0;
                // If Advise throws, the sink is never added to the list, so remove_ will not try
                // to unadvise a cookie that was never issued.
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                // The delegate is assigned only after Advise returns. An event raised in between
                // reaches this sink while the field is still null and is dropped by the sink's
                // null check.
                sink.m_TypeChangeDelegate = d;
                m_aEventSinkHelpers.Add(sink);
            }
        }

       /// <summary>
       /// Removes only the first sink whose TypeChange delegate equals d. Passing a delegate that
       /// was never added, or calling this while no sink exists, changes nothing.
       /// </summary>
       public void remove_TypeChange(_DBarcodeEvents_TypeChangeEventHandler d) {
            lock(this) {
				// Null here means no add has happened yet, or the last sink was removed, so there
				// is nothing to unadvise.
				if(m_aEventSinkHelpers == null) return;
				// count is read once. That works only because the loop stops right after RemoveAt,
				// when the list becomes one shorter.
				int count = m_aEventSinkHelpers.Count;
                for(int i = 0; i < count; i++) {
                    _DBarcodeEvents_SinkHelper sink = (_DBarcodeEvents_SinkHelper)m_aEventSinkHelpers[i];
                    // Sinks made for the other five events have this field null and are skipped.
                    if(sink.m_TypeChangeDelegate != null) {
                        // Delegate equality compares target and method, so a newly created
                        // delegate for the same method on the same instance matches the stored
                        // one.
                        if(sink.m_TypeChangeDelegate.Equals(d)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            // Unadvise with the cookie stored at add time tells the control to
                            // stop calling this sink.
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            // count was taken before RemoveAt, so 1 means the list is now empty.
                            // With one sink, count is 1 and the connection point is released. With
                            // two sinks, count is 2 and the connection stays open for the other
                            // one.
                            if(count == 1) {
                                // Drops the runtime's reference to the connection point. Nulling
                                // both fields makes the next add_ call run Init again.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
						    }
                            break;
                        }
                    }
                }
            }
        }

	/// <summary>
	/// Same steps as add_TypeChange, but the new sink holds only a TextChange delegate.
	/// </summary>
	public void add_TextChange(_DBarcodeEvents_TextChangeEventHandler d) {
            lock(this) {
                if(m_ConnectionPoint == null)
                    Init();
                _DBarcodeEvents_SinkHelper sink = new _DBarcodeEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_TextChangeDelegate = d;
                m_aEventSinkHelpers.Add(sink);
            }
        }

       /// <summary>
       /// Matches on the TextChange delegate only. Sinks for other events still count toward count,
       /// so removing the last TextChange handler while other handlers remain keeps the connection
       /// point open.
       /// </summary>
       public void remove_TextChange(_DBarcodeEvents_TextChangeEventHandler d) {
            lock(this) {
				if(m_aEventSinkHelpers == null) return;
				int count = m_aEventSinkHelpers.Count;
                for(int i = 0; i < count; i++) {
                    _DBarcodeEvents_SinkHelper sink = (_DBarcodeEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if(sink.m_TextChangeDelegate != null) {
                        if(sink.m_TextChangeDelegate.Equals(d)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count == 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
						    }
                            break;
                        }
                    }
                }
            }
        }

	/// <summary>
	/// Same steps as add_TypeChange; the sink holds only the two-argument ClickIn delegate.
	/// </summary>
	public void add_ClickIn(_DBarcodeEvents_ClickInEventHandler d) {
            lock(this) {
                if(m_ConnectionPoint == null)
                    Init();
                _DBarcodeEvents_SinkHelper sink = new _DBarcodeEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_ClickInDelegate = d;
                m_aEventSinkHelpers.Add(sink);
            }
        }

       /// <summary>
       /// Same search as remove_TypeChange, keyed on the ClickIn delegate.
       /// </summary>
       public void remove_ClickIn(_DBarcodeEvents_ClickInEventHandler d) {
            lock(this) {
				if(m_aEventSinkHelpers == null) return;
				int count = m_aEventSinkHelpers.Count;
                for(int i = 0; i < count; i++) {
                    _DBarcodeEvents_SinkHelper sink = (_DBarcodeEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if(sink.m_ClickInDelegate != null) {
                        if(sink.m_ClickInDelegate.Equals(d)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count == 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
						    }
                            break;
                        }
                    }
                }
            }
        }

	/// <summary>
	/// Same steps as add_TypeChange; the sink holds only an AutoTypeChange delegate.
	/// </summary>
	public void add_AutoTypeChange(_DBarcodeEvents_AutoTypeChangeEventHandler d) {
            lock(this) {
                if(m_ConnectionPoint == null)
                    Init();
                _DBarcodeEvents_SinkHelper sink = new _DBarcodeEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_AutoTypeChangeDelegate = d;
                m_aEventSinkHelpers.Add(sink);
            }
        }

       /// <summary>
       /// Same search as remove_TypeChange, keyed on the AutoTypeChange delegate.
       /// </summary>
       public void remove_AutoTypeChange(_DBarcodeEvents_AutoTypeChangeEventHandler d) {
            lock(this) {
				if(m_aEventSinkHelpers == null) return;
				int count = m_aEventSinkHelpers.Count;
                for(int i = 0; i < count; i++) {
                    _DBarcodeEvents_SinkHelper sink = (_DBarcodeEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if(sink.m_AutoTypeChangeDelegate != null) {
                        if(sink.m_AutoTypeChangeDelegate.Equals(d)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count == 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
						    }
                            break;
                        }
                    }
                }
            }
        }

	/// <summary>
	/// Same steps as add_TypeChange; the sink holds only a ShowTextChange delegate.
	/// </summary>
	public void add_ShowTextChange(_DBarcodeEvents_ShowTextChangeEventHandler d) {
            lock(this) {
                if(m_ConnectionPoint == null)
                    Init();
                _DBarcodeEvents_SinkHelper sink = new _DBarcodeEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_ShowTextChangeDelegate = d;
                m_aEventSinkHelpers.Add(sink);
            }
        }

       /// <summary>
       /// Same search as remove_TypeChange, keyed on the ShowTextChange delegate.
       /// </summary>
       public void remove_ShowTextChange(_DBarcodeEvents_ShowTextChangeEventHandler d) {
            lock(this) {
				if(m_aEventSinkHelpers == null) return;
				int count = m_aEventSinkHelpers.Count;
                for(int i = 0; i < count; i++) {
                    _DBarcodeEvents_SinkHelper sink = (_DBarcodeEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if(sink.m_ShowTextChangeDelegate != null) {
                        if(sink.m_ShowTextChangeDelegate.Equals(d)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count == 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
						    }
                            break;
                        }
                    }
                }
            }
        }

	/// <summary>
	/// Same steps as add_TypeChange; the sink holds only a PrintFixChange delegate.
	/// </summary>
	public void add_PrintFixChange(_DBarcodeEvents_PrintFixChangeEventHandler d) {
            lock(this) {
                if(m_ConnectionPoint == null)
                    Init();
                _DBarcodeEvents_SinkHelper sink = new _DBarcodeEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_PrintFixChangeDelegate = d;
                m_aEventSinkHelpers.Add(sink);
            }
        }

       /// <summary>
       /// Same search as remove_TypeChange, keyed on the PrintFixChange delegate.
       /// </summary>
       public void remove_PrintFixChange(_DBarcodeEvents_PrintFixChangeEventHandler d) {
            lock(this) {
				if(m_aEventSinkHelpers == null) return;
				int count = m_aEventSinkHelpers.Count;
                for(int i = 0; i < count; i++) {
                    _DBarcodeEvents_SinkHelper sink = (_DBarcodeEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if(sink.m_PrintFixChangeDelegate != null) {
                        if(sink.m_PrintFixChangeDelegate.Equals(d)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count == 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
						    }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if container does not implement
        /// IConnectionPointContainer. No connection point is looked up here; that waits for the
        /// first add.
        /// </summary>
        public _DBarcodeEvents_EventProvider(Object container) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }
        /// <summary>
        /// Runs the provider's Finalize directly, then suppresses finalization so the runtime does
        /// not run it again later.
        /// </summary>
        public void Dispose() {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Alignment settings expressed as integers from zero; only these three values have names.
    /// </summary>
    public enum AlignConstants {
        ALIGNLEFT = 0x0,
        ALIGNCENTER = 0x1,
        ALIGNRIGHT = 0x2
    }
    /// <summary>
    /// Class ID of the COM class this type creates. The attributes mark it as a creatable, licensed
    /// control whose events come from the _DBarcodeEvents source interface. The trailing double
    /// null ends that attribute's interface-name list.
    /// </summary>
    [ComImport, Guid("8A04E844-F5EF-11CF-8939-444553540000")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FLicensed | TypeLibTypeFlags.FControl)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("BARCODELib._DBarcodeEvents\0\0")]
    public class BarcodeClass : _DBarcode, Barcode, _DBarcodeEvents_Event {
        /// <summary>
        /// Extern methods like this one have no managed body: each call goes to the COM object by
        /// its DispId. The result comes back as the declared bool or short, which callers must
        /// check themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern bool CopyToClipboard();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(21)]
        public virtual extern bool CreatePictureBySize(int Width, int Height);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(22)]
        public virtual extern bool CopyToClipboardBySize(int Width, int Height);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(23)]
        public virtual extern void SetDemoText();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(24)]
        public virtual extern short SaveAsPNG([MarshalAs(UnmanagedType.BStr)] string path);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(25)]
        public virtual extern short SaveAsPNGBySize([MarshalAs(UnmanagedType.BStr)] string path, int Width, int Height);
        /// <summary>
        /// The VARIANT result is marshalled to object, and its runtime type is set by the control,
        /// so callers check the type before casting.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(26)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object /* VARIANT */ BinaryWriteAsPNGBySize(int Width, int Height);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(27)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object /* VARIANT */ BinaryWriteAsPNG();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(28)]
        public virtual extern short SaveAsBySize([MarshalAs(UnmanagedType.BStr)] string path, int Width, int Height);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(29)]
        public virtual extern short SaveAs([MarshalAs(UnmanagedType.BStr)] string path);
        /// <summary>
        /// The integer arguments pass through unchanged; the control alone decides which values are
        /// valid.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(30)]
        public virtual extern short SaveAsBySizeExtended([MarshalAs(UnmanagedType.BStr)] string path, int Width, int Height, int Format, int ColorDepth, int Transparent, int Flags, int Angle, int DPI);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(-552)]
        public virtual extern void AboutBox();
        /// <summary>
        /// These events are extern. Subscribing goes through the runtime's COM interop for the
        /// source interface named on the class, not through code in this class.
        /// </summary>
        public virtual extern event _DBarcodeEvents_TypeChangeEventHandler TypeChange;
        public virtual extern event _DBarcodeEvents_TextChangeEventHandler TextChange;
        public virtual extern event _DBarcodeEvents_ClickInEventHandler ClickIn;
        public virtual extern event _DBarcodeEvents_AutoTypeChangeEventHandler AutoTypeChange;
        public virtual extern event _DBarcodeEvents_ShowTextChangeEventHandler ShowTextChange;
        public virtual extern event _DBarcodeEvents_PrintFixChangeEventHandler PrintFixChange;
    }
    /// <summary>
    /// Barcode type codes handed to the control as integers. Values are not in declaration order
    /// and mix hex with decimal; for example, CODEDATAMATRIX is 37 (0x25), the value right after
    /// CODEPDF417 at 0x24.
    /// </summary>
    public enum TypeConstants {
        CODEISBN = 0x0,
        /// <summary>
        /// Shares 0 with CODEISBN, so the two are the same value, and converting 0 back to a name
        /// may give either one.
        /// </summary>
        CODEISBN10 = 0x0,
        CODEISBN13 = 0x26,
        CODEISBN13DUAL = 0x27,
        CODEISSN = 0x28,
        CODEISMN = 0x29,
        CODEEAN99 = 0x10,
        CODEEAN13 = 0x1,
        CODEEAN14 = 0x1D,
        CODEEAN8 = 0x2,
        CODEEAN5 = 0x3,
        CODEEAN2 = 0x4,
        CODEUPCA = 0x5,
        CODEUPCE = 0x11,
        CODE39 = 0x6,
        CODE39CHECKSUM = 0x1A,
        CODE39E = 0xA,
        CODE39ECHECKSUM = 0x1B,
        CODE25 = 0x9,
        CODE25CHECKSUM = 0x23,
        CODE25I = 0x7,
        CODE25ICHECKSUM = 0x22,
        CODABAR = 0x8,
        CODABARCHECKSUM = 0x21,
        CODECODE128A = 0xB,
        CODECODE128B = 0xC,
        CODECODE128C = 0xD,
        CODECODE128 = 0xE,
        CODEEAN128AI = 0x1C,
        CODEEAN128 = 0xF,
        /// <summary>
        /// After this base entry, the square and rectangular variants take 0x2A and 0x2B, and the
        /// 30 fixed sizes run 0x2C through 0x49 in list order.
        /// </summary>
        CODEDATAMATRIX = 37,
        CODEDATAMATRIXSQUARE = 0x2A,
        CODEDATAMATRIXRECTANGULAR = 0x2B,
        CODEDATAMATRIX10X10 = 0x2C,
        CODEDATAMATRIX12X12 = 0x2D,
        CODEDATAMATRIX8X18 = 0x2E,
        CODEDATAMATRIX14X14 = 0x2F,
        CODEDATAMATRIX8X32 = 0x30,
        CODEDATAMATRIX16X16 = 0x31,
        CODEDATAMATRIX12X26 = 50,
        CODEDATAMATRIX18X18 = 0x33,
        CODEDATAMATRIX20X20 = 0x34,
        CODEDATAMATRIX12X36 = 0x35,
        CODEDATAMATRIX22X22 = 0x36,
        CODEDATAMATRIX16X36 = 0x37,
        CODEDATAMATRIX24X24 = 0x38,
        CODEDATAMATRIX26X26 = 0x39,
        CODEDATAMATRIX16X48 = 0x3A,
        CODEDATAMATRIX32X32 = 0x3B,
        CODEDATAMATRIX36X36 = 60,
        CODEDATAMATRIX40X40 = 0x3D,
        CODEDATAMATRIX44X44 = 0x3E,
        CODEDATAMATRIX48X48 = 0x3F,
        CODEDATAMATRIX52X52 = 0x40,
        CODEDATAMATRIX64X64 = 0x41,
        CODEDATAMATRIX72X72 = 0x42,
        CODEDATAMATRIX80X80 = 0x43,
        CODEDATAMATRIX88X88 = 0x44,
        CODEDATAMATRIX96X96 = 0x45,
        CODEDATAMATRIX104X104 = 70,
        CODEDATAMATRIX120X120 = 0x47,
        CODEDATAMATRIX132X132 = 0x48,
        CODEDATAMATRIX144X144 = 0x49,
        /// <summary>
        /// The GS1 variants repeat the plain DataMatrix list, from 0x4A for the base entry through
        /// 0x6B for the last size.
        /// </summary>
        CODEGS1DATAMATRIX = 0x4A,
        CODEGS1DATAMATRIXSQUARE = 0x4B,
        CODEGS1DATAMATRIXRECTANGULAR = 0x4C,
        CODEGS1DATAMATRIX10X10 = 0x4D,
        CODEGS1DATAMATRIX12X12 = 0x4E,
        CODEGS1DATAMATRIX8X18 = 0x4F,
        CODEGS1DATAMATRIX14X14 = 80,
        CODEGS1DATAMATRIX8X32 = 0x51,
        CODEGS1DATAMATRIX16X16 = 0x52,
        CODEGS1DATAMATRIX12X26 = 0x53,
        CODEGS1DATAMATRIX18X18 = 0x54,
        CODEGS1DATAMATRIX20X20 = 0x55,
        CODEGS1DATAMATRIX12X36 = 0x56,
        CODEGS1DATAMATRIX22X22 = 0x57,
        CODEGS1DATAMATRIX16X36 = 0x58,
        CODEGS1DATAMATRIX24X24 = 0x59,
        CODEGS1DATAMATRIX26X26 = 90,
        CODEGS1DATAMATRIX16X48 = 0x5B,
        CODEGS1DATAMATRIX32X32 = 0x5C,
        CODEGS1DATAMATRIX36X36 = 0x5D,
        CODEGS1DATAMATRIX40X40 = 0x5E,
        CODEGS1DATAMATRIX44X44 = 0x5F,
        CODEGS1DATAMATRIX48X48 = 0x60,
        CODEGS1DATAMATRIX52X52 = 0x61,
        CODEGS1DATAMATRIX64X64 = 0x62,
        /// <summary>
        /// Jumps from 0x62 (98) to 100, skipping 99, which CODENONE uses. So the 30 GS1 sizes span
        /// 31 values, from 0x4D to 0x6B.
        /// </summary>
        CODEGS1DATAMATRIX72X72 = 100,
        CODEGS1DATAMATRIX80X80 = 0x65,
        CODEGS1DATAMATRIX88X88 = 0x66,
        CODEGS1DATAMATRIX96X96 = 0x67,
        CODEGS1DATAMATRIX104X104 = 0x68,
        CODEGS1DATAMATRIX120X120 = 0x69,
        CODEGS1DATAMATRIX132X132 = 0x6A,
        CODEGS1DATAMATRIX144X144 = 0x6B,
        CODEGS1128 = 0x6C,
        CODEGTIN8 = 0x6D,
        CODEGTIN12 = 0x6E,
        CODEGTIN13 = 0x6F,
        CODEGTIN14 = 0x70,
        /// <summary>
        /// The base QR code and its four error-correction variants take 0x71 through 0x75.
        /// </summary>
        CODEQRCODE = 0x71,
        CODEQRCODEECCLEVELL = 0x72,
        CODEQRCODEECCLEVELM = 0x73,
        CODEQRCODEECCLEVELQ = 0x74,
        CODEQRCODEECCLEVELH = 0x75,
        /// <summary>
        /// Each size is 4 modules wider than the previous one and one value higher. So 21x21 is
        /// 118, and 177x177 is 118 + (177 - 21) / 4 = 157, or 0x9D.
        /// </summary>
        CODEQRCODE21X21 = 0x76,
        CODEQRCODE25X25 = 0x77,
        CODEQRCODE29X29 = 120,
        CODEQRCODE33X33 = 0x79,
        CODEQRCODE37X37 = 0x7A,
        CODEQRCODE41X41 = 0x7B,
        CODEQRCODE45X45 = 0x7C,
        CODEQRCODE49X49 = 0x7D,
        CODEQRCODE53X53 = 0x7E,
        CODEQRCODE57X57 = 0x7F,
        CODEQRCODE61X61 = 0x80,
        CODEQRCODE65X65 = 0x81,
        CODEQRCODE69X69 = 130,
        CODEQRCODE73X73 = 0x83,
        CODEQRCODE77X77 = 0x84,
        CODEQRCODE81X81 = 0x85,
        CODEQRCODE85X85 = 0x86,
        CODEQRCODE89X89 = 0x87,
        CODEQRCODE93X93 = 0x88,
        CODEQRCODE97X97 = 0x89,
        CODEQRCODE101X101 = 0x8A,
        CODEQRCODE105X105 = 0x8B,
        CODEQRCODE109X109 = 140,
        CODEQRCODE113X113 = 0x8D,
        CODEQRCODE117X117 = 0x8E,
        CODEQRCODE121X121 = 0x8F,
        CODEQRCODE125X125 = 0x90,
        CODEQRCODE129X129 = 0x91,
        CODEQRCODE133X133 = 0x92,
        CODEQRCODE137X137 = 0x93,
        CODEQRCODE141X141 = 0x94,
        CODEQRCODE145X145 = 0x95,
        CODEQRCODE149X149 = 150,
        CODEQRCODE153X153 = 0x97,
        CODEQRCODE157X157 = 0x98,
        CODEQRCODE161X161 = 0x99,
        CODEQRCODE165X165 = 0x9A,
        CODEQRCODE169X169 = 0x9B,
        CODEQRCODE173X173 = 0x9C,
        CODEQRCODE177X177 = 0x9D,
        CODEIDENTCODE = 0x18,
        CODELEITCODE = 0x19,
        CODEPDF417 = 0x24,
        CODEPOSTNET = 0x12,
        CODEROYALMAIL = 0x13,
        CODEMSI = 20,
        CODE93 = 0x15,
        CODE93E = 0x16,
        CODEPZN7 = 0x17,
        /// <summary>
        /// 158 is the value right after the last QR size (157).
        /// </summary>
        CODEPZN8 = 158,
        /// <summary>
        /// 30 (0x1E) sits between CODEEAN14 at 0x1D and CODEEAN18 at 0x1F.
        /// </summary>
        CODEITF14 = 30,
        CODEEAN18 = 0x1F,
        CODESSCC18 = 0x20,
        /// <summary>
        /// 99 fills the gap left in the GS1 DataMatrix run between 98 and 100.
        /// </summary>
        CODENONE = 99
    }
}
