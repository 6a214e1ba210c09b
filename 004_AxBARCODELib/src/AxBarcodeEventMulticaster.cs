/*
 * Receives the barcode control's event calls through the _DBarcodeEvents interface and passes each
 * one on to the AxBarcode parent. Each method wraps its arguments in the matching event-argument
 * object and hands it to the parent's RaiseOn method, naming the parent as sender.
 */
using System.Runtime.InteropServices;
using BARCODELib;

namespace AxBARCODELib
{
    /// <summary>
    /// ClassInterfaceType.None means COM gets no generated class interface, so callers reach this
    /// object only through _DBarcodeEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxBarcodeEventMulticaster : _DBarcodeEvents
    {
        /// <summary>
        /// Set only in the constructor; a null parent makes every event method throw.
        /// </summary>
        private AxBarcode parent;

        public AxBarcodeEventMulticaster(AxBarcode parent)
        {
            this.parent = parent;
        }

        public virtual void TypeChange(int barcodeType)
        {
            _DBarcodeEvents_TypeChangeEvent e = new _DBarcodeEvents_TypeChangeEvent(barcodeType);
            parent.RaiseOnTypeChange(parent, e);
        }

        public virtual void TextChange(string text)
        {
            _DBarcodeEvents_TextChangeEvent e = new _DBarcodeEvents_TextChangeEvent(text);
            parent.RaiseOnTextChange(parent, e);
        }

        public virtual void ClickIn(int x, int y)
        {
            _DBarcodeEvents_ClickInEvent e = new _DBarcodeEvents_ClickInEvent(x, y);
            parent.RaiseOnClickIn(parent, e);
        }

        public virtual void AutoTypeChange(int autoType)
        {
            _DBarcodeEvents_AutoTypeChangeEvent e = new _DBarcodeEvents_AutoTypeChangeEvent(autoType);
            parent.RaiseOnAutoTypeChange(parent, e);
        }

        public virtual void ShowTextChange(int showText)
        {
            _DBarcodeEvents_ShowTextChangeEvent e = new _DBarcodeEvents_ShowTextChangeEvent(showText);
            parent.RaiseOnShowTextChange(parent, e);
        }

        public virtual void PrintFixChange(int printFix)
        {
            _DBarcodeEvents_PrintFixChangeEvent e = new _DBarcodeEvents_PrintFixChangeEvent(printFix);
            parent.RaiseOnPrintFixChange(parent, e);
        }

    }
}
