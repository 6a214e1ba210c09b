/*
 * Declares print job progress states (ToStart, Printing, Printed) and paper finishes.
 */
namespace LanleDor
{
    public enum PrintJobStatus
    {
        ToStart,
        Printing,
        Printed
    }

    public enum PaperType
    {
        Glossy,
        Matte
    }
}
