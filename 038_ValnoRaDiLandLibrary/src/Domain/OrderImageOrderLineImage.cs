/*
 * Persisted order-line image for a photo copied into the order's own folder, found by FileName
 * under the order's full-images directory. Display names come from OriginalFileName, which is
 * cleaned and capped only when set outside loading. Preview requests try the order's reduced copy
 * first and fall back to the full image, and both lookups unprotect the order before reading its
 * files. CanDeleteFullImage protects this image's own file and its "O_"-prefixed companion.
 */
using System;
using System.Windows;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    public class OrderImageOrderLineImage : OrderLineImage
    {
        public OrderImageOrderLineImage(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// True deletes the customer's original (OriginalSourceFileFullPath) when the order ends.
        /// </summary>
        public bool DeleteOriginalSourceFileAtEndOfOrder
        {
            // Kept through the custom-property accessors, unlike FileName and the other fields,
            // which use GetPropertyValue.
            get { return this.GetCustomPropertyValue<bool>("DeleteOriginalSourceFileAtEndOfOrder"); }
            set { this.SetCustomPropertyValue("DeleteOriginalSourceFileAtEndOfOrder", value); }
        }

        /// <summary>
        /// Where the photo came from (the customer's media), before it was copied into the order.
        /// </summary>
        public string OriginalSourceFileFullPath
        {
            get { return this.GetCustomPropertyValue<string>("OriginalSourceFileFullPath"); }
            set { this.SetCustomPropertyValue("OriginalSourceFileFullPath", value); }
        }

        [Exportable]
        public string FileName
        {
            get
            {
                return this.GetPropertyValue<string>("FileName");
            }
            set
            {
                this.SetPropertyValue("FileName", value);
            }
        }

        [Exportable]
        public string PartialMatteHorizontalImage
        {
            get
            {
                return this.GetPropertyValue<string>("PartialMatteHorizontalImage");
            }
            set
            {
                this.SetPropertyValue("PartialMatteHorizontalImage", value);
            }
        }

        [Exportable]
        public string PartialMatteVerticalImage
        {
            get
            {
                return this.GetPropertyValue<string>("PartialMatteVerticalImage");
            }
            set
            {
                this.SetPropertyValue("PartialMatteVerticalImage", value);
            }
        }

        public override string Name
        {
            get
            {
                // Returns the cleaned original name, not FileName, which is the name of the copy
                // inside the order folder.
                return this.OriginalFileName;
            }
        }

		[Exportable]
        public string OriginalFileName
        {
            get
            {
                return this.GetPropertyValue<string>("OriginalFileName");
            }
            set
            {
                // While XPO loads the object the stored value is kept as is; only values assigned
                // by code are purged and then truncated with a limit of 80.
                if (!this.IsLoading)
                {
                    value = PathUtils.GetStrongPurgedFileName(value);
                    value = PathUtils.GetTruncatedFileName(value, 80);
                }

                this.SetPropertyValue("OriginalFileName", value);
            }
        }

        public override string OriginalName
        {
            get
            {
                return this.OriginalFileName;
            }
        }

        public override bool CanDeleteFullImage(string fileName)
        {
            // Case-insensitive; with FileName "a.jpg", both "A.JPG" and "o_a.jpg" return false and
            // any other name returns true. A null fileName throws.
            return !fileName.Equals(this.FileName, StringComparison.OrdinalIgnoreCase)
                   && !fileName.Equals("O_" + this.FileName, StringComparison.OrdinalIgnoreCase);
        }

        public override FileInfoEx GetOriginalImageFile()
        {
            this.OrderLine.Order.Unprotect();
            return this.OrderLine.Order.FullImagesDirectory.GetChildFile(this.FileName);
        }

        protected override FileInfoEx GetImageFile(bool isPreview, Size imagePixelSize)
        {
            if (isPreview)
            {
                this.OrderLine.Order.Unprotect();
                // A null or missing reduced file falls back to the full image; imagePixelSize is
                // not used by this class.
                var reducedImage = this.OrderLine.Order.TEMP_GetReducedFile(this.FileName);
                if (reducedImage != null && reducedImage.Exists)
                {
                    return reducedImage;
                }
            }

            return this.GetOriginalImageFile();
        }
    }
}
