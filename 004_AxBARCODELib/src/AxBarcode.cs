using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BARCODELib;

namespace AxBARCODELib
{
    /// <summary>
    /// Windows Forms host of the barcode control. With no ActiveX here the control's object is the
    /// stand-in ActiveBarcode.BarcodeControl, made with the host; its properties and methods pass
    /// straight through.
    /// </summary>
    [AxHost.Clsid("{8a04e844-f5ef-11cf-8939-444553540000}")]
    [DesignTimeVisible(true)]
    [DefaultEvent("TypeChange")]
    public class AxBarcode : AxHost
    {
        private ActiveBarcode.BarcodeControl ocx = new ActiveBarcode.BarcodeControl();

        public AxBarcode() : base("8a04e844-f5ef-11cf-8939-444553540000")
        {
        }

        public event _DBarcodeEvents_TypeChangeEventHandler TypeChange;
        public event _DBarcodeEvents_TextChangeEventHandler TextChange;
        public event _DBarcodeEvents_ClickInEventHandler ClickIn;
        public event _DBarcodeEvents_AutoTypeChangeEventHandler AutoTypeChange;
        public event _DBarcodeEvents_ShowTextChangeEventHandler ShowTextChange;
        public event _DBarcodeEvents_PrintFixChangeEventHandler PrintFixChange;

        public override Color BackColor
        {
            get { return ocx.BackColor; }
            set { ocx.BackColor = value; }
        }

        public virtual TypeConstants Type
        {
            get { return ocx.Type; }
            set { ocx.Type = value; }
        }

        public override string Text
        {
            get { return ocx.Text; }
            set { ocx.Text = value; }
        }

        public virtual bool ShowText
        {
            get { return ocx.ShowText; }
            set { ocx.ShowText = value; }
        }

        public virtual short SaveAsPNGBySize(string path, int width, int height)
        {
            return ocx.SaveAsPNGBySize(path, width, height);
        }

        internal void RaiseOnTypeChange(object sender, _DBarcodeEvents_TypeChangeEvent e)
        {
            if (TypeChange != null) TypeChange(sender, e);
        }

        internal void RaiseOnTextChange(object sender, _DBarcodeEvents_TextChangeEvent e)
        {
            if (TextChange != null) TextChange(sender, e);
        }

        internal void RaiseOnClickIn(object sender, _DBarcodeEvents_ClickInEvent e)
        {
            if (ClickIn != null) ClickIn(sender, e);
        }

        internal void RaiseOnAutoTypeChange(object sender, _DBarcodeEvents_AutoTypeChangeEvent e)
        {
            if (AutoTypeChange != null) AutoTypeChange(sender, e);
        }

        internal void RaiseOnShowTextChange(object sender, _DBarcodeEvents_ShowTextChangeEvent e)
        {
            if (ShowTextChange != null) ShowTextChange(sender, e);
        }

        internal void RaiseOnPrintFixChange(object sender, _DBarcodeEvents_PrintFixChangeEvent e)
        {
            if (PrintFixChange != null) PrintFixChange(sender, e);
        }
    }
}
