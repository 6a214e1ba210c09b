/*
 * Extension methods on IImage. Command lists go to the IImageEffectService fetched from
 * ServiceManager on each call. Drawing goes through a temporary PNG file that is loaded into a
 * GDI+ bitmap.
 */
using System.Collections.Generic;
using System.Linq;

using ValnoRa.Base.Imaging.ImageEffectServices;

namespace ValnoRa.Base.Imaging
{
    public static class IImageExtensions
    {
        public static void ApplyCommands(this IImage image, params ImageCommand[] commands)
        {
            // Null or empty arrays return before the service is looked up, so no service has to be
            // registered for them.
            if (commands != null && commands.Length > 0)
            {
                var imageEffectService = ServiceManager.GetService<IImageEffectService>();
                imageEffectService.ApplyCommands(image, commands);
            }
        }

        /// <summary>
        /// Draws the image onto a GDI+ surface, stretched to the rectangle; it goes through a
        /// temporary PNG file, so any image service's images can be drawn.
        /// </summary>
        public static void Draw(this IImage image, System.Drawing.Graphics graphics, System.Drawing.Rectangle rectangle)
        {
            using (var context = new ValnoRa.Base.IO.TemporaryContext())
            {
                var file = context.GetFile();
                image.Save(file.FullName, ImageFileFormat.Png);
                // Image.FromFile keeps the file open until the bitmap is disposed, so the inner
                // using releases it before the temporary context is disposed.
                using (var bitmap = System.Drawing.Image.FromFile(file.FullName))
                {
                    graphics.DrawImage(bitmap, rectangle);
                }
            }
        }

        public static void ApplyCommands(this IImage image, IEnumerable<ImageCommand> commands)
        {
            // Count() enumerates the sequence once just for this check, and the service enumerates
            // it again, so a lazy query runs twice.
            if (commands != null && commands.Count() > 0)
            {
                var imageEffectService = ServiceManager.GetService<IImageEffectService>();
                imageEffectService.ApplyCommands(image, commands);
            }
        }
    }
}
