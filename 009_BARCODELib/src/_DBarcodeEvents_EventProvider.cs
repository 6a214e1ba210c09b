namespace BARCODELib {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The events of _DBarcodeEvents_Event, each handed to the add_/remove_ method of the same
    /// name, and the teardown that Dispose runs.
    /// </summary>
    internal sealed partial class _DBarcodeEvents_EventProvider {
        event _DBarcodeEvents_TypeChangeEventHandler _DBarcodeEvents_Event.TypeChange { add { add_TypeChange(value); } remove { remove_TypeChange(value); } }
        event _DBarcodeEvents_TextChangeEventHandler _DBarcodeEvents_Event.TextChange { add { add_TextChange(value); } remove { remove_TextChange(value); } }
        event _DBarcodeEvents_ClickInEventHandler _DBarcodeEvents_Event.ClickIn { add { add_ClickIn(value); } remove { remove_ClickIn(value); } }
        event _DBarcodeEvents_AutoTypeChangeEventHandler _DBarcodeEvents_Event.AutoTypeChange { add { add_AutoTypeChange(value); } remove { remove_AutoTypeChange(value); } }
        event _DBarcodeEvents_ShowTextChangeEventHandler _DBarcodeEvents_Event.ShowTextChange { add { add_ShowTextChange(value); } remove { remove_ShowTextChange(value); } }
        event _DBarcodeEvents_PrintFixChangeEventHandler _DBarcodeEvents_Event.PrintFixChange { add { add_PrintFixChange(value); } remove { remove_PrintFixChange(value); } }
        /// <summary>
        /// Unadvises every sink still registered and releases the connection point. Errors are
        /// swallowed: the control may already be gone.
        /// </summary>
        public void Finalize() {
            lock(this) {
                if(m_ConnectionPoint == null) return;
                try {
                    foreach(_DBarcodeEvents_SinkHelper sink in m_aEventSinkHelpers)
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                }
                catch(Exception) {
                }
            }
        }
    }
}
