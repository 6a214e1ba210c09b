namespace BARCODELib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// .NET event view of the outgoing _DBarcodeEvents interface; _DBarcodeEvents_EventProvider
    /// carries every add and remove to the control's connection point.
    /// </summary>
    [ComEventInterface(typeof(_DBarcodeEvents), typeof(_DBarcodeEvents_EventProvider))]
    [TypeLibType(((short)(16)))]
    [ComVisible(false)]
    public interface _DBarcodeEvents_Event
    {
        
        event _DBarcodeEvents_TypeChangeEventHandler TypeChange;
        
        event _DBarcodeEvents_TextChangeEventHandler TextChange;
        
        event _DBarcodeEvents_ClickInEventHandler ClickIn;
        
        event _DBarcodeEvents_AutoTypeChangeEventHandler AutoTypeChange;
        
        event _DBarcodeEvents_ShowTextChangeEventHandler ShowTextChange;
        
        event _DBarcodeEvents_PrintFixChangeEventHandler PrintFixChange;
    }
}
