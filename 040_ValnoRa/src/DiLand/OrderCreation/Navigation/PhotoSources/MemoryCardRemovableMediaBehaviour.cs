namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media.Imaging;
    using ValnoRa.DiLand.WindowsApp;

    /// <summary>
    /// Defines a removable media behaviour for memory cards.
    /// </summary>
    internal class MemoryCardRemovableMediaBehaviour : RemovableMediaBehaviour
    {
        /// <summary>
        /// Gets the name of the <see cref="RemovableMediaBehaviour"/>. 
        /// </summary>
        /// <value>
        /// The name of the <see cref="RemovableMediaBehaviour"/>.
        /// </value>
        /// <remarks>
        /// This name shouldn't be localized.
        /// </remarks>
        public override String Name
        {
            get
            {
                return "MemoryCard";
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="RemovableMediaBehaviour"/> supports auto detect.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the <see cref="RemovableMediaBehaviour" /> supports auto detect; otherwise, <c>false</c>.
        /// </value>
        public override Boolean SupportsAutoDetect
        {
            get
            {
                // Returning true lets card insertion be detected without the customer choosing
                // this source first.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="RemovableMediaBehaviour" /> supports device backup on disc.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the <see cref="RemovableMediaBehaviour" /> supports device backup on disc; otherwise, <c>false</c>.
        /// </value>
        public override Boolean SupportsDeviceBackupOnDisc
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="RemovableMediaBehaviour" /> supports to present all the volume items.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the <see cref="RemovableMediaBehaviour" /> supports the presentation of all the volume items; otherwise, <c>false</c>.
        /// </value>
        public override Boolean TryToPresentAllItems
        {
            get
            {
                // Returning true asks the caller to show every item on the volume, not just a
                // subset.
                return true;
            }
        }

        /// <summary>
        /// Gets the removable media image.
        /// </summary>
        /// <returns>
        /// The removable media image.
        /// </returns>
        public override BitmapSource GetImage()
        {
            // The reader image follows the configured card reader model.
            switch (DiLandApp.Core.Settings.CardReaderModel)
            {
                case CardReaderModel.AtechXm5u: return GetImageHelper.GetImage("Backgrounds", "AtechXM-5U.png");
                case CardReaderModel.AtechDr7: return GetImageHelper.GetImage("Backgrounds", "AtechDR-7.png");
                case CardReaderModel.AtechEx3u: return GetImageHelper.GetImage("Backgrounds", "AtechEX-3U.png");
                case CardReaderModel.ImageDevice: return GetImageHelper.GetImage("Backgrounds", "ImageDevice.png");
                case CardReaderModel.Generic1: return GetImageHelper.GetImage("Backgrounds", "Generic 1.png");
                case CardReaderModel.Generic2: return GetImageHelper.GetImage("Backgrounds", "Generic 2.png");
                case CardReaderModel.AtechExS3: return GetImageHelper.GetImage("Backgrounds", "AtechEX-S3.png");
                case CardReaderModel.AtechExS3C: return GetImageHelper.GetImage("Backgrounds", "AtechEX-S3C.png");
                // Unlisted models, including any added later, show the default reader image.
                default: return GetImageHelper.GetImage("Backgrounds", "AtechXM-35U.png");
            }
        }

        /// <summary>
        /// Gets the insertion overlay image.
        /// </summary>
        /// <returns>
        /// The insertion overlay image.
        /// </returns>
        public override BitmapSource GetInsertionOverlayImage()
        {
            return GetImageHelper.GetImage("Backgrounds", "MemoryCardIn.png");
        }

        /// <summary>
        /// Gets the removotion overlay image.
        /// </summary>
        /// <returns>
        /// The removotion overlay image.
        /// </returns>
        public override BitmapSource GetRemotionOverlayImage()
        {
            return GetImageHelper.GetImage("Backgrounds", "MemoryCardOut.png");
        }

        /// <summary>
        /// Gets the associated drive types.
        /// </summary>
        /// <returns>
        /// The associated drive types.
        /// </returns>
        protected override IEnumerable<DriveType> GetDriveTypes()
        {
            // Only removable drives are matched, so fixed disks and optical drives are never
            // treated as memory cards.
            yield return DriveType.Removable;
        }
    }
}
