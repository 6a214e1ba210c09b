using System;
using System.Drawing;

namespace ValnoRa.Printer
{
    /// <summary>
    /// Contiene metodi di utilità comune
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// Restituisce il Size da confrontare sensibile all'orientamento del sizeToCompare (size e sizeToCompare hanno altezza/larghezza invertite)
        /// </summary>
        /// <param name="size">Size</param>
        /// <param name="sizeToCompare">Size a cui confrontare per sapere se restituire size invertito o no</param>
        public static Size AdjustSizeTo(Size size, Size sizeToCompare)
        {
            // The sizes are swapped only when one is portrait and the other is landscape. A square
            // on either side never causes a swap.
            if ((size.Height > size.Width && sizeToCompare.Height < sizeToCompare.Width) ||
                (size.Height < size.Width && sizeToCompare.Height > sizeToCompare.Width))
            {
                var i = size.Height;
                size.Height = size.Width;
                size.Width = i;
            }

            return size;
        }

        /// <summary>
        /// Taglia l'immagine in base ai limiti dati
        /// </summary>
        /// <param name="image">Immagine da tagliare</param>
        /// <param name="x">Coordinata x a cui iniziare il taglio</param>
        /// <param name="y">Coordinata y a cui iniziare il taglio</param>
        /// <param name="width">Larghezza del taglio</param>
        /// <param name="height">Altezza del taglio</param>
        /// <returns>Immagine tagliata</returns>
        public static Image CropImage(Image image, int x, int y, int width, int height)
        {
            // The input image is always disposed, so callers must stop using it and keep only the
            // returned clone. The clone's pixel format matches the copied bitmap.
            using (Bitmap img = new Bitmap(image))
            {
                image.Dispose();
                return img.Clone(new Rectangle(x, y, width, height), img.PixelFormat);
            }
        }

        /// <summary>
        /// Restituisce un Rectangle in base al Rectangle passato ingrandito(diff>0) o rimpicciolito(diff<0)
        /// </summary>
        /// <param name="r">Rectangle di partenza</param>
        /// <param name="diff">Differenza da applicare</param>
        public static Rectangle GetChangedRect(Rectangle r, int diff)
        {
            // The diff is applied on every side. For example, (10,10,100,50) with diff 5 gives
            // (5,5,110,60).
            return new Rectangle(
                r.X - diff,
                r.Y - diff,
                r.Width + (diff * 2),
                r.Height + (diff * 2));
        }

        /// <summary>
        /// Restituisce il Rectangle circoscritto
        /// </summary>
        /// <param name="maxRect">Rectangle</param>
        /// <param name="size">Size</param>
        /// <param name="adjust">Adatta l'orientamento di size a quello di maxRect</param>
        public static Rectangle GetInnerRect(Rectangle maxRect, Size size, bool adjust)
        {
            // With adjust set, a portrait size inside a landscape rectangle is turned to landscape
            // before fitting, and the reverse also holds.
            if (adjust) size = AdjustSizeTo(size, maxRect.Size);
            return GetInnerRect(maxRect, size);
        }

        /// <summary>
        /// Restituisce il Rectangle circoscritto
        /// </summary>
        /// <param name="maxRect">Rectangle</param>
        /// <param name="size">Size</param>
        public static Rectangle GetInnerRect(Rectangle maxRect, Size size)
        {
            var maxSize = maxRect.Size;

            Size sz = GetInnerSize(size, maxSize);

            // The result is centred in maxRect. Odd widths and heights lose a pixel to integer
            // halving.
            return new Rectangle(
                maxRect.X + (maxRect.Width / 2) - (sz.Width / 2),
                maxRect.Y + (maxRect.Height / 2) - (sz.Height / 2),
                sz.Width, sz.Height);
        }

        public static Size GetInnerSize(Size origSize, Size maxSize)
        {
            // conversione forrma decimale
            double origSizeRappDouble = Convert.ToDouble(origSize.Height) / Convert.ToDouble(origSize.Width);
            // conversione forrma decimale
            double maxSizeRappDouble = Convert.ToDouble(maxSize.Height) / Convert.ToDouble(maxSize.Width);
            // per risoluzione circoscritta
            int maxSizeWidth = maxSize.Width;
            // This finds the largest size with origSize's ratio that fits inside maxSize. For
            // example, 400x300 in 200x200 gives 200x150, and 300x400 in 200x200 gives 150x200. A
            // zero width on either size makes the ratio infinite or NaN.
            int maxSizeHeight = Convert.ToInt32(maxSizeWidth * origSizeRappDouble);
            if (origSizeRappDouble > maxSizeRappDouble)
            {
                maxSizeHeight = maxSize.Height;
                maxSizeWidth = Convert.ToInt32(maxSizeHeight / origSizeRappDouble);
            }

            return new Size(maxSizeWidth, maxSizeHeight);
        }

        /// <summary>
        /// Restituisce il Size invertito (width=height, height=width)
        /// </summary>
        public static Size GetInvertedSize(Size size)
        {
            return new Size(size.Height, size.Width);
        }

        /// <summary>
        /// Restituisce la larghezza/altezza maggiore tra la width/height di un Size che rispetta maxSize
        /// </summary>
        /// <param name="origSize">Oggetto principale</param>
        /// <param name="maxSize">Dimensioni massime richieste</param>
        /// <returns>Restituisce la misura massima (width o height) del Size richiesto</returns>
        public static int GetMaxSize(Size origSize, Size maxSize)
        {
            var sz = GetInnerSize(origSize, maxSize);
            // This returns the longer side of the fitted size. When the sides are equal, the width
            // is returned.
            if (sz.Height <= sz.Width) return sz.Width;
            return sz.Height;
        }

        /// <summary>
        /// Restituisce il Rectangle circoscrivente di un quadrato in base al Size passato
        /// </summary>
        /// <param name="maxRect">Rectangle</param>
        /// <param name="size">Size</param>
        /// <remarks>La differenza rispetto al metodo GetInnerRect è il fatto che un quadrato è circoscritto 
        /// se almeno uno dei lati è minore rispetto al 
        /// Rectangle passato, il metodo GetInnerRect invece richiede che i lati siano minori o uguali
        /// </remarks>
        public static Rectangle GetOuterRect(Rectangle maxRect, Size size)
        {
            var maxSize = maxRect.Size;

            // The outer size can be larger than maxRect, so the returned X or Y can be negative.
            Size sz = GetOuterSize(size, maxSize);

            return new Rectangle(
                maxRect.X + (maxRect.Width / 2) - (sz.Width / 2),
                maxRect.Y + (maxRect.Height / 2) - (sz.Height / 2),
                sz.Width, sz.Height);
        }

        public static Size GetOuterSize(Size origSize, Size maxSize)
        {
            // conversione forrma decimale
            double origSizeRappDouble = Convert.ToDouble(origSize.Height) / Convert.ToDouble(origSize.Width);
            // conversione forrma decimale
            double maxSizeRappDouble = Convert.ToDouble(maxSize.Height) / Convert.ToDouble(maxSize.Width);
            // per risoluzione circoscritta
            int maxSizeWidth = maxSize.Width;
            // This is the mirror of GetInnerSize. It returns the smallest size with origSize's
            // ratio that covers maxSize, so one side may exceed it. For example, 400x300 over
            // 200x200 gives 267x200.
            int maxSizeHeight = Convert.ToInt32(maxSizeWidth * origSizeRappDouble);
            if (origSizeRappDouble < maxSizeRappDouble)
            {
                maxSizeHeight = maxSize.Height;
                maxSizeWidth = Convert.ToInt32(maxSizeHeight / origSizeRappDouble);
            }

            return new Size(maxSizeWidth, maxSizeHeight);
        }

        /// <summary>
        /// The image is first turned a quarter turn whenever its orientation differs from the
        /// page's. It is then cropped to the largest centred region with the page's ratio. For
        /// example, a 3000x2000 image on an 850x1100 page is rotated to 2000x3000. It is then
        /// cropped to 2000x2588 at y=206.
        /// </summary>
        public static Image GetPreparedImage(string path, int width, int height)
        {
            var image = Image.FromFile(path);

            // se le dimensioni delle immagini sono rispettivamente una Landscape e l'altra Portrait ruoto per uniformare
            if ((image.Width > image.Height && width < height ) ||
                (image.Width < image.Height && width > height ))
                image.RotateFlip(RotateFlipType.Rotate90FlipNone);

            var origRect = new Rectangle(0, 0, image.Width, image.Height);
            var destRect = new Size(width,height);
            // Here origRect is the region to fit inside and destRect only supplies the ratio. The
            // rectangle that results always lies within the image bounds.
            var outerRect = GetInnerRect(origRect, destRect, true);
            // When the ratios already match, the loaded image is returned uncropped. In either
            // case the caller owns the result and must dispose it.
            if (outerRect.Size != image.Size)
                image = CropImage(image, outerRect.X, outerRect.Y, outerRect.Width, outerRect.Height);

            return image;
        }

        /// <summary>
        /// Restituisce il Rectangle ridotto di origSize
        /// </summary>
        /// <param name="origSize">Dimensione sorgente</param>
        /// <param name="origRect">Rectangle sorgente da adattare</param>
        /// <param name="destRect">Dimensione su cui adattare il destRect</param>
        public static Rectangle GetReducedRect(Size origSize, Rectangle origRect, Rectangle destRect)
        {
            // rapporto 
            double widthPorzPercentage = Convert.ToDouble(destRect.Width) / Convert.ToDouble(origSize.Width);
            // rapporto 
            double heightPorzPercentage = Convert.ToDouble(destRect.Height) / Convert.ToDouble(origSize.Height);
            // This maps origRect from origSize coordinates into destRect, then shifts it by
            // destRect's position. For example, origSize 200x100 with rect (50,50,100,50) into
            // destRect (10,0,100,50) gives (35,25,50,25).
            return new Rectangle(
                Convert.ToInt32(origRect.X * widthPorzPercentage + destRect.X), Convert.ToInt32(origRect.Y * heightPorzPercentage + destRect.Y),
                Convert.ToInt32(origRect.Width * widthPorzPercentage), Convert.ToInt32(origRect.Height * heightPorzPercentage)
            );
        }
        
        /// <summary>
        /// Restituisce il Rectangle ridotto di origSize
        /// </summary>
        /// <param name="origSize">Dimensione sorgente</param>
        /// <param name="origRect">Rectangle sorgente da adattare</param>
        /// <param name="destSize">Dimensione su cui adattare il destRect</param>
        public static Rectangle GetReducedRect(Size origSize, Rectangle origRect, Size destSize)
        {
            // rapporto 
            double widthPorzPercentage = Convert.ToDouble(destSize.Width) / Convert.ToDouble(origSize.Width);
            // rapporto 
            double heightPorzPercentage = Convert.ToDouble(destSize.Height) / Convert.ToDouble(origSize.Height);

            // This is the same scaling as the other overload, but with no offset, so the result
            // starts from the destination's origin.
            return new Rectangle(
                Convert.ToInt32(origRect.X * widthPorzPercentage), Convert.ToInt32(origRect.Y * heightPorzPercentage),
                Convert.ToInt32(origRect.Width * widthPorzPercentage), Convert.ToInt32(origRect.Height * heightPorzPercentage)
            );
        }

        /// <summary>
        /// Ruota il Rectangle origRect di una certa origSize di un angolo di angle gradi
        /// </summary>
        /// <param name="origSize">Dimensione sorgente</param>
        /// <param name="origRect">Dimensione da ruotare</param>
        /// <param name="angle">Angolo in gradi (90,180,270)</param>
        public static Rectangle GetRotatedRect(Size origSize, Rectangle origRect, int angle)
        {
            // Each pass is a quarter turn. Angles are truncated to whole multiples of 90, and zero
            // or negative angles leave the rectangle unchanged. For example, size 100x50 with rect
            // (10,5,20,10) becomes (35,10,10,20).
            for (int i = 0; i < angle / 90; i++)
            {
                origRect = new Rectangle(
                    (origSize.Height - origRect.Height) - origRect.Y, origRect.X,
                    origRect.Height, origRect.Width
                    );
                // The size is swapped on each pass so the next quarter turn uses the rotated
                // frame.
                origSize = new Size(origSize.Height, origSize.Width);
            }

            return origRect;
        }


    }
}
