/*
 * Converts image commands to and from XML text made of consecutive C elements with no enclosing
 * root. The writer stores N (enum name), PP (parameters) and V (value), and adds A (area) and I
 * (original size) when an area is set; numbers, rectangles and sizes use invariant-culture type
 * converters. The reader wraps the text in a temporary CC root, parses it and reverses the
 * mapping. Both sides catch exceptions per command, so a command that cannot be written or read is
 * left out rather than failing the whole list.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using System.Text;

namespace ValnoRa.Base.Imaging
{
    public static class ImageCommandUtils
    {
        public static string ConvertCommandsToString(this IEnumerable<ImageCommand> commands)
        {
            StringBuilder commandsAsString = new StringBuilder();

            TypeConverter doubleConverter = TypeDescriptor.GetConverter(typeof(double));
            TypeConverter rectConverter = TypeDescriptor.GetConverter(typeof(System.Windows.Rect));
            TypeConverter sizeConverter = TypeDescriptor.GetConverter(typeof(System.Windows.Size));

            foreach (ImageCommand c in commands)
            {
                try
                {
                    // Enum.GetName returns null for a value that is not a defined ImageEffect; the
                    // XAttribute constructor then throws on the null value, and the catch below
                    // drops that command.
                    string effectName = Enum.GetName(typeof(ImageEffect), c.Effect);
                    List<XAttribute> attributes = new List<XAttribute>() { new XAttribute("N", effectName), new XAttribute("PP", StringUtils.OrDefault(c.Parameters, "")), new XAttribute("V", doubleConverter.ConvertToInvariantString(c.Value)) };

                    if (c.Area != Rect.Empty)
                    {
                        attributes.Add(new XAttribute("A", rectConverter.ConvertToInvariantString(c.Area)));
                        attributes.Add(new XAttribute("I", sizeConverter.ConvertToInvariantString(c.OriginalImageSize)));
                    }

                    commandsAsString.Append(new XElement("C", attributes.ToArray()));
                }
                catch (Exception)
                {
                }
            }

            return commandsAsString.ToString();
        }

        public static IList<ImageCommand> ConvertStringToCommands(string commandsAsString)
        {
            List<ImageCommand> commands = new List<ImageCommand>();
            if (StringUtils.IsNullOrEmpty(commandsAsString)) return commands;

            TypeConverter doubleConverter = TypeDescriptor.GetConverter(typeof(double));
            TypeConverter rectConverter = TypeDescriptor.GetConverter(typeof(System.Windows.Rect));
            TypeConverter sizeConverter = TypeDescriptor.GetConverter(typeof(System.Windows.Size));

            // The CC wrapper gives the concatenated C elements a single root so XElement.Parse
            // accepts them; malformed text throws here, outside the per-command try, so the whole
            // call fails.
            XElement doc = XElement.Parse("<CC>" + commandsAsString + "</CC>");
            foreach (XElement commandElement in doc.Elements("C"))
            {
                try
                {
                    // A missing N or V attribute makes Attribute return null, and the resulting
                    // exception skips that command; an unknown effect name fails Enum.Parse in the
                    // same way.
                    string effectName = commandElement.Attribute("N").Value;
                    double value = (double)doubleConverter.ConvertFromInvariantString(commandElement.Attribute("V").Value);

                    ImageEffect effect = (ImageEffect)Enum.Parse(typeof(ImageEffect), effectName);
                    ImageCommand command = new ImageCommand(effect, value);

                    if (commandElement.Attribute("A") != null)
                    {
                        command.Area = (Rect)rectConverter.ConvertFromInvariantString(commandElement.Attribute("A").Value);
                        // If A is present without I, this throws and the whole command is dropped,
                        // not just its area.
                        command.OriginalImageSize = (Size)sizeConverter.ConvertFromInvariantString(commandElement.Attribute("I").Value);
                    }

                    if (commandElement.Attribute("PP") != null)
                    {
                        command.Parameters = commandElement.Attribute("PP").Value;
                    }

                    commands.Add(command);
                }
                catch (Exception)
                {
                }
            }

            return commands;
        }
    }
}
