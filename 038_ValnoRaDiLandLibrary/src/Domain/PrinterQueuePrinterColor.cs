using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The remaining level of one ink or ribbon colour of a printer.
    /// </summary>
    public class PrinterQueuePrinterColor
    {
        public PrinterQueuePrinterColor(string name, int value, Brush brush)
        {
            Name = name;
            Value = value;
            Brush = brush;
        }

        public Brush Brush { get; private set; }

        public string Name { get; private set; }

        public int Value { get; private set; }
    }
}
