using System;
using System.Xml.Linq;

namespace ValnoRa.DiLand.WindowsApp.Utils
{
    /// <summary>
    /// The hardware details sent with an activation sticker.
    /// </summary>
    public static class ActivationStickerUseUtils
    {
        public static XElement GetMachineElement()
        {
            return new XElement("Machine",
                new XAttribute("MachineName", Environment.MachineName),
                new XAttribute("OSVersion", Environment.OSVersion),
                new XAttribute("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem),
                new XAttribute("ProcessorCount", Environment.ProcessorCount));
        }
    }
}
