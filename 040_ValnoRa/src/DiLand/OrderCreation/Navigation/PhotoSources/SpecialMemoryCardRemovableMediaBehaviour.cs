/*
 * Wraps a removable-media device whose name is given to the constructor. At construction it looks
 * up that device's settings in the XML file from KisFileHelper.GetKisFile, taking the first Device
 * element whose Name attribute matches. The same name is used as the display name and as the media
 * code. A name equal to "usb" in any letter case also scans fixed drives and turns off presenting
 * all items.
 */
using ValnoRa.Base.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ValnoRa.DiLand.WindowsApp;

using ValnoRa.Base.Utils;
using System.Xml.Linq;
using System.Collections;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class SpecialMemoryCardRemovableMediaBehaviour : MemoryCardRemovableMediaBehaviour
    {
        /// <summary>
        /// Stays null when the file does not exist or no Device element matches the name;
        /// PositionFromBottom relies on that.
        /// </summary>
        public XElement node;
        readonly string deviceNode;

        public SpecialMemoryCardRemovableMediaBehaviour(string name)
        {
            deviceNode = name;
            
            var kisFile = KisFileHelper.GetKisFile();
			if (kisFile.Exists)
			{
				var xDoc = XDocument.Load(kisFile.FullName);

                node = xDoc.Root.Descendants("Device").Where(x => x.Attribute("Name").Value == name).FirstOrDefault();
			}
        }

        public override string Name
        {
            get { return deviceNode; }
        }


        public int PositionFromBottom
        {
            get 
            {
                // Falls back to 50 when no matching element was found.
                if (node != null) return Int32.Parse(node.Attribute("PositionFromBottom").Value);
                else return 50;
            }
        }

        public override bool TryToPresentAllItems
        {
            get
            {
                if (string.Equals(Name, "usb", StringComparison.OrdinalIgnoreCase))
                    return false;
                else
                    return base.TryToPresentAllItems;
            }
        }

        public override string GetKisMediaCode()
        {
            return deviceNode;
        }

        protected override IEnumerable<DriveType> GetDriveTypes()
        {
            // For "usb" fixed drives are yielded too, so both drive types are scanned; every other
            // name yields removable drives only.
            if (string.Equals(Name, "usb", StringComparison.OrdinalIgnoreCase))
            {
                yield return DriveType.Removable;
                yield return DriveType.Fixed;
            }
            else
                yield return DriveType.Removable;
        }
    }
}
