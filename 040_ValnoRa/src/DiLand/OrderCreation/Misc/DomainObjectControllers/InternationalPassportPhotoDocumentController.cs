/*
 * Manages passport photo document definitions and which countries' documents are listed. The
 * country filter is a semicolon-separated list stored in the settings' PassportPhotosDefault.
 * GetItems keeps only documents whose Country is in that list, or all documents when the setting
 * has no content. A controller action builds a chooser from the country English names read from
 * the passport photos file and preselects the stored countries. On confirmation it writes back the
 * joined selection, marks the setting modified, commits, and asks the owner to refresh. Deletion
 * is disabled, and any edit marks the document customized and commits at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class InternationalPassportPhotoDocumentController : DomainObjectController<InternationalPassportPhotoDocument>
	{
		/// <summary>
		/// Deleting passport photo documents is always disallowed through this controller.
		/// </summary>
		public override bool CanDeleteObjects
		{
			get
			{
				return false;
			}
		}


		public override string GetDefaultSortField()
		{
			return "FullName";
		}

		public override string GetDisplayMemberPath()
		{
			return "FullName";
		}

		public override IList GetItems(Session session)
		{
			var passportPhotos = base.GetItems(session).OfType<InternationalPassportPhotoDocument>().ToList();
            string passportCountries = Settings.GetSettings().PassportPhotosDefault;
			if (StringUtils.HasContent(passportCountries))
			{
				// For example, "DE;FR" becomes ["DE","FR"], and a document is kept only if its
				// Country equals one entry exactly, with case and surrounding spaces counted.
				var countries = StringUtils.OrDefault(passportCountries, "").Split(';').ToList();
				return passportPhotos.Where(x => countries.Contains(x.Country)).ToList();
			}
			else
				return passportPhotos;
		}

		public override void OnObjectChanged(DomainObject obj)
		{
			base.OnObjectChanged(obj);
			((InternationalPassportPhotoDocument)obj).Customized = true;
			obj.UnitOfWork.CommitChanges();
		}

		protected override void AddActions(System.Action<DomainObjectControllerAction> add)
		{
			base.AddActions(add);

			add(new DomainObjectControllerAction("S_Config_InternationalPassportPhotoDocuments_SetUpCountries", delegate(DependencyObject owner)
                  {
					  // A separate unit of work holds the settings, so the country change is
					  // committed only when the dialog confirms and does not touch the list's
					  // session.
					  var uow = new UnitOfWork();
					  var settings = Settings.GetSettings(uow);
					  List<string> countries = DomainHelper.GetInternationalPassportPhotos(DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName).Select(x => x.EnglishName).ToList();
					  List<NameValue<string, string>> itemsSourceList = new List<NameValue<string, string>>();
					  foreach (var country in countries)
						  itemsSourceList.Add(new NameValue<string, string>(country, country));
					  List<NameValue<string, string>> selectedItems = new List<NameValue<string, string>>();
					  foreach (var item in itemsSourceList)
					  {
                          // The stored list is read and split again for each item, and an empty
                          // setting leaves nothing preselected.
                          string passportCountries = settings.PassportPhotosDefault;
						if (StringUtils.HasContent(passportCountries))
						{
							var countriesArray = passportCountries.Split(';');
							if (countriesArray.Contains(item.Value.ToString())) selectedItems.Add(item);
						}
					  }
					  var chooserControl = new ChooserProcessView(itemsSourceList, "Name", null, true, selectedItems);
					  ViewUtils.OpenDialog(owner, "S_Config_InternationalPassportPhotoDocuments_SetUpCountries", string.Empty,
						chooserControl, delegate
						{
							// The selected values are joined with ";" without a trailing
							// separator, so selecting A and then B stores "A;B".
							string countries1 = string.Empty;
							foreach (NameValue<string, string> item in chooserControl.SelectedItems)
							{
								if (StringUtils.HasContent(countries1))
									countries1 += ";";
								countries1 += item.Value;
							}
                            settings.PassportPhotosDefault = countries1;
                            settings.PassportPhotosDefaultModified = true;
							uow.CommitChanges();
							// The owner is refreshed only when it implements ISupportsUpdateData,
							// so the list reapplies the new country filter.
							var supportsUpdate = owner as ISupportsUpdateData;
							if (supportsUpdate != null)
								supportsUpdate.UpdateData();

						});
				  })
			);
		}
	}
}
