/*
 * Holds the printable area and resolution of one profile product, plus a free-form property table.
 * Pixel dimensions are either supplied by the caller or computed from dpi and size. Each instance
 * gets its own GUID string as an id, and apart from PaperType and the contents of CustomProps,
 * everything is fixed at construction.
 */
using System;
using System.Collections;

using ValnoRa.Common;

namespace ValnoRa.DiLand {
    /// <summary>
    /// Summary description for ProfileProductInfo.
    /// </summary>
    public sealed class ProfileProductInfo {
        /// <summary>
        /// A new GUID is generated for every instance, so two objects built from identical
        /// arguments still have different Oid values.
        /// </summary>
        private string oid = Convert.ToString(Guid.NewGuid());
        private string description = null;

        /// <summary>
        /// Stays 0 unless it is set through the PaperType property; neither constructor takes it.
        /// </summary>
        private int paperType = 0;
        private int dpiX = 0;
        private int dpiY = 0;
        private int height = 0;
        private int width = 0;
        private int pixelHeight = 0;
        private int pixelWidth = 0;

        /// <summary>
        /// The table object itself cannot be replaced, but callers can add and remove entries
        /// through CustomProps.
        /// </summary>
        private Hashtable customProps = new Hashtable();

        /// <summary>
        /// Use this overload when the pixel size is known. The pixel values are stored exactly as
        /// given, with no check that they agree with dpi and size.
        /// </summary>
        public ProfileProductInfo(string description, int dpiX, int dpiY, int height, int width, int pixelHeight, int pixelWidth) {
            this.description = description;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            this.height = height;
            this.width = width;
            this.pixelHeight = pixelHeight;
            this.pixelWidth = pixelWidth;
        }
        /// <summary>
        /// Derives each pixel dimension from the matching dpi and physical size: the height uses
        /// dpiY and the width uses dpiX.
        /// </summary>
        public ProfileProductInfo(string description, int dpiX, int dpiY, int height, int width) {
            this.description = description;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            this.height = height;
            this.width = width;
            this.pixelHeight = CommonHelper.ConvertToPixel(dpiY, height);
            this.pixelWidth = CommonHelper.ConvertToPixel(dpiX, width);
        }

        public string Oid {
            get {
                return this.oid;
            }
        }

        public string Description {
            get {
                return this.description;
            }
        }

        public int PaperType {
            get {
                return this.paperType;
            }
            set {
                this.paperType = value;
            }
        }

        public int DpiX {
            get {
                return this.dpiX;
            }
        }

        public int DpiY {
            get {
                return this.dpiY;
            }
        }

        public int Height {
            get {
                return this.height;
            }
        }

        public int Width {
            get {
                return this.width;
            }
        }

        public int PixelHeight {
            get {
                return this.pixelHeight;
            }
        }

        public int PixelWidth {
            get {
                return this.pixelWidth;
            }
        }

        public Hashtable CustomProps {
            get {
                return this.customProps;
            }
        }

        /// <summary>
        /// The object's text form is its description.
        /// </summary>
        public override string ToString() {
            return this.description;
        }
    }
}
