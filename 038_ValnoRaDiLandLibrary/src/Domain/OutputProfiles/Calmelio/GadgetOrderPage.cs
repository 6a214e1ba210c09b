/*
 * Holds one in-memory page bitmap that starts all white, lets callers paint black rectangles or
 * images stretched into rectangles on it, and saves it as JPEG. Each paint call opens its own
 * Graphics on the bitmap, and the bitmap is released through the DisposableObject registration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
    class GadgetOrderPage : DisposableObject
    {
        private Image page;

        public GadgetOrderPage(int width, int height)
        {
            page = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(page))
            {
                graphics.Clear(System.Drawing.Color.White);
            }
        }

        public void FillBlack(int x, int y, int width, int height)
        {
            using (Graphics graphics = Graphics.FromImage(page))
            {
                graphics.FillRectangle(System.Drawing.Brushes.Black, x, y, width, height);
            }
        }

        public void FillImage(string fileName, int x, int y, int width, int height)
        {
            // The source image is disposed as soon as it is drawn, so the file opened by
            // Image.FromFile is not held beyond this call.
            using (Image croppedZoomedImage = Image.FromFile(fileName))
            using (Graphics graphics = Graphics.FromImage(page))
            {
                // Painting black first makes any transparent or uncovered part of the rectangle
                // show black.
                graphics.FillRectangle(System.Drawing.Brushes.Black, x, y, width, height);
                // Stretches the image to exactly width by height without keeping its aspect ratio.
                graphics.DrawImage(croppedZoomedImage, x, y, width, height);
            }
        }

        public void Save(string fileName)
        {
            page.Save(fileName, ImageFormat.Jpeg);
        }

        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            base.RegisterDisposableObjects(disposableObjects);

            // Registering the bitmap makes disposing this page dispose the bitmap too.
            disposableObjects.Add(page);
        }




    }
}
