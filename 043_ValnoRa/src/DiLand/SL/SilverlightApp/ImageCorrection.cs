/*
 * Turns a photo's crop, size limit and effect list into an XML command string, in a fixed order:
 * Crop first, then Resize, then one entry per effect in list order. Effects that have several enum
 * names are folded onto one XML name. Filter effects are expanded into the commands FilterManager
 * returns for that filter id.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Imaging;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    public class ImageCorrection
    {
        /// <summary>
        /// Commands are applied in list order, and one whose Value is 0 is left out, so on/off
        /// effects such as Sepia need a non-zero Value to appear.
        /// </summary>
        public List<ImageCommand> Commands = new List<ImageCommand>();
        public int Angle;
        /// <summary>
        /// Null means no Crop element is written.
        /// </summary>
        public Int32Rect? CropRect = null;
        /// <summary>
        /// Zero or less means no Resize; a positive value is used for both width and height, so
        /// 1024 gives Width 1024 and Height 1024.
        /// </summary>
        public int MaxSize;

        public string GetStringCommands()
        {
            XElement xml = new XElement("Commands");

            // Crop

            if (CropRect != null)
            {
                var rect = CropRect.Value;
                xml.Add(new XElement("Crop",
                    new XAttribute("X", rect.X),
                    new XAttribute("Y", rect.Y),
                    new XAttribute("Width", rect.Width),
                    new XAttribute("Height", rect.Height)));
            }

            // Resize

            if (MaxSize > 0)
            {
                xml.Add(new XElement("Resize",
                    new XAttribute("Width", MaxSize),
                    new XAttribute("Height", MaxSize)
                    ));
            }

            // Fixes & Filters

            foreach (var c in Commands)
            {
                if (c.Value != 0)
                {
                    switch (c.Effect)
                    {
                        case ImageEffect.AutoLevels:
                        case ImageEffect.Brightness:
                        case ImageEffect.Contrast:
                        case ImageEffect.Highlight:
                        case ImageEffect.Saturation:
                        case ImageEffect.Shadow:
                        case ImageEffect.UnsharpMask:
                            // The attribute is named after the effect, so Brightness 20 becomes a
                            // Correction element with a Brightness attribute of 20.
                            xml.Add(new XElement("Correction", new XAttribute(c.Effect.ToString(), c.Value)));
                            break;

                        // AutoLevel is written under the AutoLevels attribute, the same as
                        // AutoLevels.
                        case ImageEffect.AutoLevel:
                            xml.Add(new XElement("Correction", new XAttribute("AutoLevels", c.Value)));
                            break;

                        // Sharpen and Sharpness both become a Sharpness attribute.
                        case ImageEffect.Sharpen:
                        case ImageEffect.Sharpness:
                            xml.Add(new XElement("Correction", new XAttribute("Sharpness", c.Value)));
                            break;

                        // BlackAndWhite is written as a Blackwhite element, the same as the
                        // Blackwhite effect below.
                        case ImageEffect.BlackAndWhite:
                            xml.Add(new XElement("Blackwhite"));
                            break;

                        // The kiosk's automatic red-eye removal goes under the helper's Redeye.
                        case ImageEffect.AutoRedEye:
                        case ImageEffect.RemoveRedEye:
                            xml.Add(new XElement("Redeye"));
                            break;

                        // These effects take their element name straight from the enum name and
                        // carry no value.
                        case ImageEffect.Blackwhite:
                        case ImageEffect.Redeye:
                        case ImageEffect.Retro:
                        case ImageEffect.Sepia:
                        case ImageEffect.Mirror:
                            xml.Add(new XElement(c.Effect.ToString()));
                            break;

                        case ImageEffect.Filter:
                        case ImageEffect.DiLandFilter:
                            // The cast to int picks the filter, and every element FilterManager
                            // returns is appended in order.
                            var commands = GetCommandsFromFilter((int)c.Value);
                            foreach (var command in commands)
                            {
                                xml.Add(command);
                            }

                            break;

                        // Any other effect adds nothing.
                        default:
                            break;
                    }
                }
            }

            return xml.ToString();
        }

        /// <summary>
        /// Uses a new FilterManager on each call and copies the filter's commands into a list.
        /// </summary>
        private List<XElement> GetCommandsFromFilter(int filterId)
        {
            List<XElement> list = new List<XElement>();

            FilterManager m = new FilterManager();
            IEnumerable<XElement> commands = m.GetImageFilterCommands(filterId);

			foreach (XElement xmlElement in commands)
            {
                list.Add(xmlElement);
            }

            return list;
        }
    }
}
