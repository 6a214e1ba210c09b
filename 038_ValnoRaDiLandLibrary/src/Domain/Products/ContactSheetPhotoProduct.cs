/*
 * Defines a creatable contact sheet product that prints several photos, with quantity changes not
 * always allowed and with placeholder defaults for header, caption and footer. It also returns the
 * field lists for custom editing and for the print tool.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
 
namespace ValnoRa.DiLand.Library.Domain.Products {
    [CreableType("S_Config_Products_ContactSheet_SingularName")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ContactSheetPhotoProduct : MultiPhotoProduct {
        public ContactSheetPhotoProduct(Session session) : base(session) { }

        /// <summary>
        /// Reports that the quantity of this product cannot always be changed.
        /// </summary>
        public override bool AlwaysCanChangeQuantity { get { return false;} }

        public override void AfterConstruction() {
            base.AfterConstruction();
            // The % tokens are stored literally as placeholder text in these defaults.
            this.HeaderText = "Order N. %order% (%date%)";
            this.CaptionText = "%filename%";
            this.FooterText = "%page% / %totalpages%";

            // On IXVONO QuickLab the header, caption and footer texts start empty, overriding the
            // defaults just set.
            if(DomainGlobal.IsIxvonoQuickLab) {
                // PRDINT-2153 removed 'ordine' in header and caption on ixvono quicklab, job shopping
                this.HeaderText = string.Empty;
                this.CaptionText = string.Empty;
                this.FooterText = string.Empty;
            }
        }

        public override string GetCustomFields() {
            // Both field strings share the orientation, grid, crop and spacing groups. Only this
            // one adds Watermark and the header, footer and caption settings, while the print tool
            // list adds identification, barcode and margin fields.
            return "Orientation+KeepImageOrientation*+UseComposition,Rows+Columns+Watermark,ApplyCropByDefault+HorizontalSpacingInMm+VerticalSpacingInMm,HeaderText+HeaderFont,FooterText+FooterFont,CaptionText+CaptionFont";
        }

        public override string GetPrintToolFields() {
            return "Name,DefaultOutputProfileChannel+Visible,ProductPaperTypes+Icon,ProductCode,BarcodeType+Ean,GS1DataMatrix240,Orientation+KeepImageOrientation*+UseComposition,Rows+Columns,ApplyCropByDefault+HorizontalSpacingInMm+VerticalSpacingInMm;MarginTopInMm+MarginBottomInMm+MarginLeftInMm+MarginRightInMm";
        }
    }
}
