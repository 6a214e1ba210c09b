namespace Epson_A
{
    /// <summary>
    /// The DX100 is driven through the same PSM_SDKLib.dll as the SL-D700; the host registers
    /// both drivers when that library is present.
    /// </summary>
    class DX100NativeMethods : SLD700NativeMethods
    {
    }
}
