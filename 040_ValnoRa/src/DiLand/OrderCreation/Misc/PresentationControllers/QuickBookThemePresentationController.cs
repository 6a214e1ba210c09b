/*
 * Extends the product option controller for quick book themes. Callers can hide the add command
 * through CanAddItem. When the SLThemes feature is on, it also offers an action that creates a
 * theme for each folder in the SL themes directory that no child theme uses yet.
 */
using System;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;
using System.Linq;
using ValnoRa.Base.IO;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers {
	public class QuickBookThemePresentationController : ProductOptionPresentationController {
		private readonly PresentationCategory category;

		public QuickBookThemePresentationController(PresentationCategory category, Func<Session, PresentationItem> createItem) : base(category, createItem) {
			this.category = category;
			CanAddItem = true;
		}

		public bool CanAddItem { get; set; }

		public override bool SupportsAddItem {
			get {
				return CanAddItem;
			}
		}
		protected override void AddActions(Action<DomainObjectControllerAction> add) {
			base.AddActions(add);
			if (DiLandApp.Core.Features.SLThemes) {
				add(new DomainObjectControllerAction("SLThemes", value => {
					// The existing SLTheme values are gathered first, so running the action twice
					// adds nothing new. The match is an exact string comparison, so folders that
					// differ only in case count as new.
					var slThemes = category.GetAllChildrenByType<QuickBookTheme>(false).Select(x => x.SLTheme).Distinct().ToList();
					foreach (var directory in DiLandRepository.Current.SLThemesDirectory.GetDirectories("*")) {
						if (!slThemes.Contains(directory.Name)) {
							// Each new theme is built in the category's own session and takes the
							// folder name as both its display name and its SLTheme value.
							var newSLTheme = new QuickBookTheme(category.Session);
							newSLTheme.Name = directory.Name;
							newSLTheme.SLTheme = directory.Name;
							category.AddChild(newSLTheme);
						}
					}
				}));
			}
		}
	}
}
