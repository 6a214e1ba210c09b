namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiASK400
{
    /// <summary>
    /// A paper the printer's Windows driver offers: its name, e.g. "(6x4)", and its DEVMODE code.
    /// </summary>
    public struct PaperSize
    {
        public short Code { get; set; }
        public string Name { get; set; }
    }
}
