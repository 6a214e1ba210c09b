/*
 * Implements removable-media behaviour for optical discs: only CD-ROM drives are scanned for a
 * directory, the tray can be opened and closed, and media is copied locally before better
 * thumbnails are made. Background, insertion and removal images are picked by the configured disc
 * reader model, with vertical and horizontal slot-in readers getting their own variants.
 */
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.WindowsApp;
using DiscReaderModel = ValnoRa.DiLand.WindowsApp.DiscReaderModel;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class DiscRemovableMediaBehaviour : RemovableMediaBehaviour
    {
        public override bool CopyLocalBeforeBetterThumb
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "CD/DVD"; }
        }

        public override bool SupportsOpenClose
        {
            get { return true; }
        }

        /// <summary>
        /// Runs the base hook first, then asks the core to close the disc drive; Open mirrors this
        /// with an eject.
        /// </summary>
        public override void Close()
        {
            base.Close();
            DiLandApp.Core.DiscClose();
        }

        public override BitmapSource GetImage()
        {
            // Any model other than the two slot-in kinds gets the plain disc image; the same
            // three-way choice is repeated for the insertion and removal overlays.
            switch (DiLandApp.Core.Settings.DiscReaderModel)
            {
                case DiscReaderModel.VerticalSlotIn:
                    return GetImageHelper.GetImage("Backgrounds", "SlotInVerticalDisc.png", false);
                case DiscReaderModel.HorizontalSlotIn:
                    return GetImageHelper.GetImage("Backgrounds", "SlotInHorizontalDisc.png", false);
                default:
                    return GetImageHelper.GetImage("Backgrounds", "Disc.png", false);
            }
        }

        public override BitmapSource GetInsertionOverlayImage()
        {
            switch (DiLandApp.Core.Settings.DiscReaderModel)
            {
                case DiscReaderModel.VerticalSlotIn:
                    return GetImageHelper.GetImage("Backgrounds", "SlotInVerticalDiscIn.png", false);
                case DiscReaderModel.HorizontalSlotIn:
                    return GetImageHelper.GetImage("Backgrounds", "SlotInHorizontalDiscIn.png", false);
                default:
                    return GetImageHelper.GetImage("Backgrounds", "DiscIn.png", false);
            }
        }

        public override string GetKisMediaCode()
        {
            return "DVD";
        }

        public override BitmapSource GetRemotionOverlayImage()
        {
            switch (DiLandApp.Core.Settings.DiscReaderModel)
            {
                case DiscReaderModel.VerticalSlotIn:
                    return GetImageHelper.GetImage("Backgrounds", "SlotInVerticalDiscOut.png", false);
                case DiscReaderModel.HorizontalSlotIn:
                    return GetImageHelper.GetImage("Backgrounds", "SlotInHorizontalDiscOut.png", false);
                default:
                    return GetImageHelper.GetImage("Backgrounds", "DiscOut.png", false);
            }
        }

        public override void Open()
        {
            base.Open();
            DiLandApp.Core.DiscEject();
        }

        protected override IEnumerable<DriveType> GetDriveTypes()
        {
            // Because only CDRom is yielded, RemovableMediaBehaviour.GetDirectory considers
            // optical drives alone, returning the first ready, non-ignored one whose root exists.
            yield return DriveType.CDRom;
        }
    }
}
