/*
 * Defines a passport-photo package print product, stored in its parent's table. It never offers
 * biometric data, gives no per-order-line name and files itself under the package-prints
 * presentation category. Ensure finds one, or creates one, by a prefixed system code.
 */
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using System.Xml.Serialization;
using System.Windows;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.Products {
    [MapInheritance(MapInheritanceType.ParentTable)]
	[CreableType("S_Config_Products_PassportPhotoPackagePrint_SingularName")]
	public class PassportPhotoPackagePrintProduct : PassportPhotoProduct {
        public PassportPhotoPackagePrintProduct(Session session)
			: base(session) { }

		/// <summary>
		/// Gets a value indicating whether this instance supports passort photos biometric data.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance supports passport photos biometric data; otherwise, <c>false</c>.
		/// </value>
		public override bool SupportsPassportPhotosBiometricData {
			get { return false; }
		}

        /// <summary>
        /// Looks the product up by "PassportPhotoPackagePrintProduct_" plus productSysCode, so "A4"
        /// becomes "PassportPhotoPackagePrintProduct_A4". An existing product is returned
        /// unchanged; the other arguments are used only when a new one is created.
        /// </summary>
        public static PassportPhotoPackagePrintProduct Ensure(Session session, string productSysCode, string name, OutputProfileChannel channel, double widthInMm, double heightInMm) {
            string productSysCodeConcatenate = "PassportPhotoPackagePrintProduct_" + productSysCode;
            // The as cast turns a product of another type with the same code into null, so a new
            // object is built in that case.
            PassportPhotoPackagePrintProduct checkProduct = DomainHelper.GetProductBySysCode(session, productSysCodeConcatenate) as PassportPhotoPackagePrintProduct;
            if(checkProduct == null) {
                checkProduct = new PassportPhotoPackagePrintProduct(session) {
                    Name = name,
                    SysCode = productSysCodeConcatenate,
                    DefaultOutputProfileChannel = channel,
                    WidthInMm = widthInMm,
                    HeightInMm = heightInMm
                };
                // Runs only for newly built products, after width and height are set.
                checkProduct.AutoSetupByCellSize();
            }
            return checkProduct;
        }

		public override string GetPrintToolFields() {
            return "Name,DefaultOutputProfileChannel+Visible,ProductPaperTypes+Icon,ProductCode,BarcodeType+Ean,GS1DataMatrix240,Orientation+Rows+Columns,HeightInMm+WidthInMm,HorizontalSpacingBetweenCalmeLionMm+SpacingBetweenCalmeLionMm,IncludesPortrait";
		}

        public override string GetProductNameByOrderLine(OrderLine orderLine) {
            return null;
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root) {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.PackagePrints);
        }

        protected override string GetDefaultIconName() {
            return "PackagePrint.png";
        }   
    }
}
