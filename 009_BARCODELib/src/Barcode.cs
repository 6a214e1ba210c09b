namespace BARCODELib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of the control: its dispatch interface and its events under one name;
    /// new Barcode() creates a BarcodeClass.
    /// </summary>
    [ComImport()]
    [Guid("0BFA85A2-F9B8-11CF-8939-444553540000")]
    [CoClass(typeof(BarcodeClass))]
    public interface Barcode : _DBarcode, _DBarcodeEvents_Event
    {
    }
}
