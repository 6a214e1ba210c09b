/*
 * Exposes the printer name used by a Windows printer output profile.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public interface IWindowsPrinterOutputProfile
    {
        string PrinterName { get; }
    }
}
