namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A channel able to print now, with the parameter that picks its printer and the state
    /// shown next to its name.
    /// </summary>
    public class ReadyToPrintOutputProfileChannel
    {
        public ReadyToPrintOutputProfileChannel(string name, OutputProfileChannel channel, string parameter, string status, bool isAvailable)
        {
            Name = name;
            Channel = channel;
            Parameter = parameter;
            Status = status;
            IsAvailable = isAvailable;
        }

        public OutputProfileChannel Channel { get; private set; }

        public bool IsAvailable { get; private set; }

        public string Name { get; private set; }

        public OutputProfileChannel OutputProfileChannel
        {
            get { return Channel; }
        }

        public string Parameter { get; private set; }

        public string Status { get; private set; }
    }
}
