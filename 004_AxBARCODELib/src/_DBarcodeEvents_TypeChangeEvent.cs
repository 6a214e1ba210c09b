namespace AxBARCODELib
{
    /// <summary>
    /// Holds the barcode type as the raw integer the control sent.
    /// </summary>
    public class _DBarcodeEvents_TypeChangeEvent
    {
        public int barcodeType;

        public _DBarcodeEvents_TypeChangeEvent(int barcodeType)
        {
            this.barcodeType = barcodeType;
        }
    }
}
