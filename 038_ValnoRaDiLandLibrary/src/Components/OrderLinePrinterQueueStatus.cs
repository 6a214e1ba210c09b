/*
 * Lists the two states of an order line printer queue.
 */
namespace ValnoRa.DiLand.Library.Components
{
    public enum OrderLinePrinterQueueStatus
    {
        Ready,
        Suspended,
    }
}
