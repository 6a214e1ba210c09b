using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A theme of photo books and cards: its backgrounds, font, borders and the ID photo card
    /// graphics (or the SL theme folder) its pages are laid out on.
    /// </summary>
    public class QuickBookTheme : PresentationItem
    {
        public QuickBookTheme(Session session)
            : base(session)
        { }

        [Exportable]
        public PresentationCategory BackgroundPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("BackgroundPresentationCategory"); }
            set { SetPropertyValue("BackgroundPresentationCategory", value); }
        }

        public bool HasBackgrounds
        {
            get { return BackgroundPresentationCategory != null && BackgroundPresentationCategory.Children.Count > 0; }
        }

        [Exportable]
        public QuickBookThemeBackgroundMode BackgroundMode
        {
            get { return GetPropertyValue<QuickBookThemeBackgroundMode>("BackgroundMode"); }
            set { SetPropertyValue("BackgroundMode", value); }
        }

        [Exportable]
        public double BorderWidth
        {
            get { return GetPropertyValue<double>("BorderWidth"); }
            set { SetPropertyValue("BorderWidth", value); }
        }

        /// <summary>
        /// The images of the theme's pages have a shadow.
        /// </summary>
        [Exportable]
        public bool Shadow
        {
            get { return GetPropertyValue<bool>("Shadow"); }
            set { SetPropertyValue("Shadow", value); }
        }

        [Exportable]
        public string FontName
        {
            get { return GetPropertyValue<string>("FontName"); }
            set { SetPropertyValue("FontName", value); }
        }

        public bool HasIDPhotoCardGraphics
        {
            get { return IDPhotoCardGraphicPresentationCategory != null && IDPhotoCardGraphicPresentationCategory.GetAllChildrenByType<IDPhotoCardGraphic>(false).Count > 0; }
        }

        [Exportable]
        public PresentationCategory IDPhotoCardGraphicPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("IDPhotoCardGraphicPresentationCategory"); }
            set { SetPropertyValue("IDPhotoCardGraphicPresentationCategory", value); }
        }

        [Exportable, Size(SizeAttribute.Unlimited)]
        public string Model
        {
            get { return GetPropertyValue<string>("Model"); }
            set { SetPropertyValue("Model", value); }
        }

        [Exportable]
        public bool SelectIDPhotoCardGraphicBeforePhotos
        {
            get { return GetPropertyValue<bool>("SelectIDPhotoCardGraphicBeforePhotos"); }
            set { SetPropertyValue("SelectIDPhotoCardGraphicBeforePhotos", value); }
        }

        /// <summary>
        /// The folder of SLThemes the theme's layouts are read from, if any.
        /// </summary>
        [Exportable]
        public string SLTheme
        {
            get { return GetPropertyValue<string>("SLTheme"); }
            set { SetPropertyValue("SLTheme", value); }
        }

        /// <summary>
        /// The theme's graphics with the proportions of a page of the given size.
        /// </summary>
        public IEnumerable<IDPhotoCardGraphic> GetIDPhotoCardGraphicsBySize(double width, double height)
        {
            if (IDPhotoCardGraphicPresentationCategory == null)
            {
                return new IDPhotoCardGraphic[0];
            }
            var size = new System.Windows.Size(width, height);
            return IDPhotoCardGraphicPresentationCategory.GetAllChildrenByType<IDPhotoCardGraphic>(false)
                .Where(x => x.Width > 0 && x.Height > 0 && SizeUtils.HasSameRatio(size, new System.Windows.Size(x.Width, x.Height), 0.05))
                .OrderBy(x => x.Page).ToList();
        }

        /// <summary>
        /// Drops the broken links and empty subcategories of the theme's background and graphic categories.
        /// </summary>
        public void Purge()
        {
            if (BackgroundPresentationCategory != null)
            {
                BackgroundPresentationCategory.Purge();
            }
            if (IDPhotoCardGraphicPresentationCategory != null)
            {
                IDPhotoCardGraphicPresentationCategory.Purge();
            }
        }
    }
}
