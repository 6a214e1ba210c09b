namespace AxBARCODELib
{
    /// <summary>
    /// Holds the text as the control sent it.
    /// </summary>
    public class _DBarcodeEvents_TextChangeEvent
    {
        public string text;

        public _DBarcodeEvents_TextChangeEvent(string text)
        {
            this.text = text;
        }
    }
}
