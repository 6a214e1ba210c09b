/*
 * Presentation controller for a fixed category whose new items come from a factory supplied by the
 * caller; adding is always allowed.
 */
using System;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers {
	public class SimplePresentationController : PresentationController {
		private readonly Func<Session,PresentationItem> createItem;
		private readonly PresentationCategory defaultCategory;

		public SimplePresentationController(PresentationCategory defaultCategory, Func<Session, PresentationItem> createItem) {
			this.defaultCategory = defaultCategory;
			this.createItem = createItem;
		}

		public override bool SupportsAddItem {
			get {
				return true;
			}
		}

		/// <summary>
		/// The caller's session is handed to the factory unchanged, and the factory's result is
		/// returned as is.
		/// </summary>
		public override PresentationItem CreateItem(Session session) {
			return createItem(session);
		}

		public override PresentationCategory GetDefaultCategory(Session session) {
			return defaultCategory;
		}
	}
}
