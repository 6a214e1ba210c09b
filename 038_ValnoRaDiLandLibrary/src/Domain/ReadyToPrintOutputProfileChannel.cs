namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A channel able to print now: the printer it prints on, the parameter that picks that
    /// printer and whether it is preselected.
    /// </summary>
    public class ReadyToPrintOutputProfileChannel
    {
        public ReadyToPrintOutputProfileChannel(string name, OutputProfileChannel channel, string printerName, string parameter, bool isDefault)
        {
            Name = name;
            Channel = channel;
            PrinterName = printerName;
            Parameter = parameter;
            IsDefault = isDefault;
        }

        public OutputProfileChannel Channel { get; private set; }

        public bool IsDefault { get; private set; }

        public string Name { get; private set; }

        public string Parameter { get; private set; }

        public string PrinterName { get; private set; }
    }
}
