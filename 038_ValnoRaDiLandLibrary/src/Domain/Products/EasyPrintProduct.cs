/*
 * Models a product whose photo count, page count and editing options come from a gadget definition
 * in gadget.ini, picked by the EasyPrintProductId custom property. EnsureReadGadget loads that
 * definition once into the gadget field, and every member that needs it calls it first:
 * CreatePages, the photo and page ranges, the composition actions and GetGadget. The same
 * EasyPrint directory also supplies diland.xml, which places the product in a category tree, and
 * an icon file named after the product id. Page and low-quality sizes are constants, and
 * crop-related choices are switched off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Com.Calmelio;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.Products {
	[MapInheritance(MapInheritanceType.OwnTable)]
	[CreableType("Prodotto EasyPrint")]
	public class EasyPrintProduct : CompositionProduct {

		/// <summary>
		/// Cached gadget definition; stays null until a member that needs it runs.
		/// </summary>
		Gadget gadget;

		public EasyPrintProduct(Session session) : base(session) { }


		[NonPersistent, Exportable]
		public string CompositionWarning {
			get {
				return GetCustomPropertyValue<string>("CompositionWarning", null);
			}
			set {
				SetCustomPropertyValue("CompositionWarning", value);
			}
		}

		[Exportable, NonPersistent]
		public bool EasyPrintBeginGroup {
			get {
				return GetCustomPropertyValue("EasyPrintBeginGroup", false);
			}
			set {
				SetCustomPropertyValue("EasyPrintBeginGroup", value);
			}
		}

		/// <summary>
		/// Key into gadget.ini, the Id attributes in diland.xml and the icon file name, so it must
		/// be set before the gadget is first read.
		/// </summary>
		[Exportable, NonPersistent, DomainField("Nome prodotto EasyPrint", DomainFieldType.String)]
		public string EasyPrintProductId {
			get {
				return GetCustomPropertyValue<string>("EasyPrintProductId", null);
			}
			set {
				SetCustomPropertyValue("EasyPrintProductId", value);
			}
		}


		public override bool SupportsGraphics {
			get {
				return false;
			}
		}

		public override bool SupportsHotFolder {
			get {
				return false;
			}
		}

		public override bool SupportsPricesPerImage {
			get {
				return false;
			}
		}

		public override bool SupportsPricesPerPage {
			get {
				return false;
			}
		}




		public override void AfterConstruction() {
			base.AfterConstruction();
		}

		public override bool CanChangeCropOrientation() {
			return false;
		}

		public override bool CanChangeFitOrFill() {
			return false;
		}

		/// <summary>
		/// Loads the gadget first so the job gets a filled-in definition, then hands page building
		/// for the order line to PrepareEasyPrintOrderPagesJob.
		/// </summary>
		public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode) {
			EnsureReadGadget();
			var prepareJob = new PrepareEasyPrintOrderPagesJob(this, gadget, orderLine);
			prepareJob.Execute();
		}

		public override string GetCustomFields() {
			return "EasyPrintProductId";
		}

		public override Size GetDefaultCropSize(Size originalSize) {
			return originalSize;
		}

		public override ImageSource GetDefaultIcon() {
			// The icon is looked up as the product id plus a fixed suffix; a missing or
			// zero-length file yields null instead of an image.
			var iconFileName = EasyPrintProductId + "§icon.png";
			var icon = DiLandRepository.Current.EasyPrintDirectory.GetChildFile(iconFileName);
			if (icon.Exists && icon.Length > 0) {
				return Base.Imaging.ImagingUtils.GetBitmapImage(icon.FullName, true);
			}
			return null;
		}

		public Gadget GetGadget() {
			EnsureReadGadget();
			return gadget;
		}

		public override Size GetLowQualitySize() {
			return new Size(1240, 850);
		}

		public override Size GetPageSize(OrderLine orderLine, int pagePosition) {
			var size = new Size(780, 340);
			return size;
		}

		/// <summary>
		/// Being an iterator, the body and its gadget load run only when the sequence is
		/// enumerated. Edit and change-photo always appear. Sorting needs more than one photo, and
		/// paper, graphics, size and colour actions appear only when the gadget offers more than
		/// one choice: two entries in Carte add the paper action, one does not.
		/// </summary>
		public override IEnumerable<ProductCompositionAction> GetProductCompositionActions() {
			EnsureReadGadget();
			yield return new ProductCompositionAction("S_Views_EasyPrintViewPagesControl_ChangeCropAndEffects", "EditPhoto", "ModifyPage");
			yield return new ProductCompositionAction("S_Views_EasyPrintViewPagesControl_ChangePhotos", "ChangePhoto", "ChangeVis");
			if (gadget.Foto > 1) {
				yield return new ProductCompositionAction("S_Views_EasyPrintViewPagesControl_SortPhotos", "SortPhotos", "Thumbs");
			}
			if (gadget.Carte.Count > 1) {
				yield return new ProductCompositionAction("S_Views_EasyPrintViewPagesControl_Paper", "ChangeEasyPrintProductPaper", "BringToFront");
			}
			if (gadget.Grafiche.Count > 1) {
				yield return new ProductCompositionAction("S_Views_EasyPrintViewPagesControl_Graphics", "ChangeEasyPrintProductGraphics", "Edge");
			}
			if (gadget.Taglie.Count > 1) {
				yield return new ProductCompositionAction("S_Views_EasyPrintViewPagesControl_Size", "ChangeEasyPrintProductSize", "DimText");
			}
			if (gadget.Colori.Count > 1) {
				yield return new ProductCompositionAction("S_Views_EasyPrintViewPagesControl_Color", "ChangeEasyPrintProductColor", "Color");
			}
		}

		public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context) {
			EnsureReadGadget();
			// Minimum and maximum are both gadget.Foto, so exactly that many photos are accepted;
			// Foto 3 gives 3..3.
			return new Range<int>(gadget.Foto, gadget.Foto);
		}

		public override Range<int> GetRangeOfAvailablePagesPerOrderLine() {
			EnsureReadGadget();
			return new Range<int>(gadget.Pagine, gadget.Pagine);
		}

		public override bool ShowGadgetPreviewBackground(OrderLine orderLine) {
			return false;
		}

		protected override void AddValidationErrors(Action<String> add) {
			base.AddValidationErrors(add);
		}

		protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root) {
			// Reads diland.xml on every call and finds the Gadget element whose Id equals
			// EasyPrintProductId; with no match the product goes directly under the Gadgets
			// category.
			var dilandxml = XDocument.Load(DiLandRepository.Current.EasyPrintDirectory.GetChildFile("diland.xml").FullName);
			var gadgets = root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Gadgets);
			var gadgetsNodes = dilandxml.Descendants("Gadget");
			var thisGadget = gadgetsNodes.FirstOrDefault(x => x.Attribute("Id").Value.Equals(EasyPrintProductId));
			if (thisGadget == null) {
				return gadgets;
			}
			// Climbs from the gadget up to the Categories element, pushing each ancestor's Name,
			// then pops them so the categories are created from the root down. Example: Categories
			// > Cups > Mugs > Gadget pushes Mugs then Cups, and the result is Gadgets/Cups/Mugs.
			var stack = new Stack<string>();
			while (!thisGadget.Parent.Name.ToString().Equals("Categories", StringComparison.OrdinalIgnoreCase)) {
				stack.Push(thisGadget.Parent.Attribute("Name").Value);
				thisGadget = thisGadget.Parent;
			}
			while (stack.Count > 0) {
				gadgets = gadgets.GetOrCreateChildCategoryByName(stack.Pop());
			}
			return gadgets;
		}

		protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step) {
			return new EasyPrintPagesView();
		}

		/// <summary>
		/// Reads gadget.ini only while the field is empty, then keeps the entry for
		/// EasyPrintProductId for the life of this instance.
		/// </summary>
		private void EnsureReadGadget() {
			if (gadget == null) {
				var gadgetList = new GadgetList(DiLandRepository.Current.EasyPrintDirectory.GetChildFile("gadget.ini").FullName);
				gadget = gadgetList[EasyPrintProductId];
			}
		}
	}
}
