/*
 * Click handlers for a nested field editor, each letting the user pick a new value for one
 * property of the object being edited. Most handlers read the current value from the shared
 * result, build the list of allowed values, and pass both to the view's ChooseEnumValues or
 * ChooseKeyValueValues helper. The printer, country, receipt printer and printer driver format
 * handlers instead build a ChooserProcessView and open it with ViewUtils.OpenDialog; the dialog's
 * callback writes the choice back into result.Value. The view, field, result and header members
 * are shared by all handlers, so a handler must run only after they are set. The paper type
 * handlers first ask the current product's channel for paper types, and fall back to the types of
 * every output profile when that gives none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.DigitalSignage;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
	/// <summary>
	/// Edit Object Properties Process View
	/// </summary>
	public partial class EditObjectPropertiesProcessView : UserControl, IConfirmable
	{
		private sealed partial class FieldEditor
		{
			#region Lambdas

			/// <summary>
			/// result.Value is unboxed to this enum, so it must hold a value of exactly this type;
			/// a null or differently typed value throws when the button is clicked. This applies to
			/// each cast in the handlers below. Only two stretch modes are offered here,
			/// UniformToFill first.
			/// </summary>
			public void EditFlexyImageStretchMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (FlexyImageStretchMode)result.Value, new System.Enum[]
					{
						FlexyImageStretchMode.UniformToFill, FlexyImageStretchMode.Uniform,
					});
			}

			public void EditPMILabOutputProfileChannelMultiProductStrategy(object sender, RoutedEventArgs e)
			{
				// The strategies are offered in their declared order.
				view.ChooseEnumValues(field, result, (PMILabOutputProfileChannelMultiProductStrategy)result.Value, new System.Enum[]
					{
						PMILabOutputProfileChannelMultiProductStrategy.Default, PMILabOutputProfileChannelMultiProductStrategy.Single, PMILabOutputProfileChannelMultiProductStrategy.SilverHalide, PMILabOutputProfileChannelMultiProductStrategy.Canvas, PMILabOutputProfileChannelMultiProductStrategy.Gift,
					});
			}

			/// <summary>
			/// The array sets both which orientations the user may pick and the order they are
			/// shown in: Free, then Horizontally, then Vertically.
			/// </summary>
			public void EditGadgetProductOrientation(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (GadgetProductOrientation)result.Value, new System.Enum[]
					{
						GadgetProductOrientation.Free, GadgetProductOrientation.Horizontally, GadgetProductOrientation.Vertically,
					});
			}

			/// <summary>
			/// The colours are listed in the order written here, which is the order the chooser
			/// gets them.
			/// </summary>
			public void EditBackgroundColor(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (BackgroundColor)result.Value, new System.Enum[]
					{
						BackgroundColor.Default, BackgroundColor.Blue, BackgroundColor.Brown, BackgroundColor.Green, BackgroundColor.Pink, BackgroundColor.Purple, BackgroundColor.Red, BackgroundColor.DarkGrey, BackgroundColor.Teal, BackgroundColor.Lime, BackgroundColor.Magenta, BackgroundColor.Mango, BackgroundColor.DarkBlue, BackgroundColor.Orange,
					});
			}

			public void EditQuickBookThemeBackgroundMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (QuickBookThemeBackgroundMode)result.Value, new System.Enum[]
					{
						QuickBookThemeBackgroundMode.UseOneBackground, QuickBookThemeBackgroundMode.UseAllBackgrounds,
					});
			}

			public void EditImportEventPhotosStrategy(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (ImportEventPhotosStrategy)result.Value, new System.Enum[]
					{
						ImportEventPhotosStrategy.ImportAllPhotos, ImportEventPhotosStrategy.ImportOnlyNewPhotos, ImportEventPhotosStrategy.ImportAndDelete,
					});
			}

			public void EditFlexibleProductsMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (FlexibleProductsMode)result.Value, new System.Enum[]
					{
						FlexibleProductsMode.Disabled, FlexibleProductsMode.SingleWhiteBorder, FlexibleProductsMode.DoubleWhiteBorder,
					});
			}

			/// <summary>
			/// The print finishes are offered in the order written here: Fine comes before Auto.
			/// </summary>
			public void EditMitsubishiCPUSBXPMPrintFinish(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (MitsubishiCPUSBXPMPrintFinish)result.Value, new System.Enum[]
					{
						MitsubishiCPUSBXPMPrintFinish.Fine, MitsubishiCPUSBXPMPrintFinish.Auto, MitsubishiCPUSBXPMPrintFinish.UltraFine,
					});
			}

			public void EditOutputProfileChannelVerification(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (OutputProfileChannelVerification)result.Value, new System.Enum[]
					{
						OutputProfileChannelVerification.OnlyAvailableChannels, OutputProfileChannelVerification.AllSupportedChannels,
					});
			}

			/// <summary>
			/// Nothing happens unless the edited object is a printer driver output profile channel.
			/// </summary>
			public void EditPrinterDriverFormat(object sender, RoutedEventArgs e)
			{
				PrinterDriverOutputProfileChannel outputProfileChannel = view.currentObject as PrinterDriverOutputProfileChannel;
				if (outputProfileChannel != null)
				{
					// XPO reports whether the channel has not been saved yet; a new channel may
					// pick any format.
					bool isNew = outputProfileChannel.Session.IsNewObject(outputProfileChannel);
					// A saved channel can change its format only when the channel itself is
					// variable; otherwise the click is ignored.
					if (!isNew && !outputProfileChannel.IsVariable)
					{
						return;
					}
					PrinterDriverOutputProfile outputProfile = outputProfileChannel.OutputProfile as PrinterDriverOutputProfile;
					PrinterDriver driver = outputProfile.GetPrinterDriver();
					// allFormats is used only to find the name of the stored format. That way a
					// stored id that belongs to a non-variable format still gives the chooser a
					// starting name.
					var allFormats = driver.GetFormats().ToList();
					// Only variable formats are offered for selection.
					var availableFormats = driver.GetFormats().Where(x => x.IsVariable).ToList();
					List<PrinterDriverFormat> formats = availableFormats;
					// The current format's name is passed so the chooser can start on it.
					ChooserProcessView choose = new ChooserProcessView(formats.Select(x => x.Name).Distinct(), null, allFormats.Where(x => x.Id == (string)result.Value).Select(x => x.Name).FirstOrDefault(), false);

					// The chooser works with names, but the channel stores ids. If two variable
					// formats share the name "A4", the name is listed once, and the callback
					// stores the id of whichever comes first in the list.
					ViewUtils.OpenDialog(
						view,
						header,
						field.HelpMessage,
						choose,
						() =>
						{
							// The channel stores the format by its id, the one the chosen name belongs to.
							result.Value = formats.First(x => x.Name == choose.SelectedItem.ToString()).Id;
						});
				}
			}

			public void EditProductDesignMode(object sender, RoutedEventArgs e)
			{
				// The modes are offered in their declared order.
				view.ChooseEnumValues(field, result, (ProductDesignMode)result.Value, new System.Enum[]
				{
					ProductDesignMode.Simple, ProductDesignMode.Creative, ProductDesignMode.Builder,
				});
			}

			public void EditOrderableObjectVisibility(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (OrderableObjectVisibility)result.Value, new System.Enum[]
				{
					OrderableObjectVisibility.Visible, OrderableObjectVisibility.Hidden,
				});
			}
			public void EditDuplexPrintingFlipMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (DuplexPrintingFlipMode)result.Value, new System.Enum[]
				{
					DuplexPrintingFlipMode.OnLongEdge, DuplexPrintingFlipMode.OnShortEdge,
				});
			}
			public void EditFitImageBehaviour(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (FitImageBehaviour)result.Value, new System.Enum[]
				{
					FitImageBehaviour.LeaveOriginal, FitImageBehaviour.ApplyWhiteBorders,
				});
			}
			public void EditFillImageBehaviour(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (FillImageBehaviour)result.Value, new System.Enum[]
				{
					FillImageBehaviour.Crop, FillImageBehaviour.CropOnlyIfChanged, FillImageBehaviour.Never,
				});
			}
			public void EditWiFiMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (WiFiMode)result.Value, new System.Enum[]
				{
					WiFiMode.Normal, WiFiMode.AdHoc,
				});
			}
			public void EditDiscReader(object sender, RoutedEventArgs e)
			{
				// The reader models are offered in their declared order.
				view.ChooseEnumValues(field, result, (DiscReaderModel)result.Value, new System.Enum[]
				{
					DiscReaderModel.Classic, DiscReaderModel.VerticalSlotIn, DiscReaderModel.HorizontalSlotIn, DiscReaderModel.HorizontalSlotInWithTray, DiscReaderModel.FlyingCD, DiscReaderModel.DiMAGE_E30, DiscReaderModel.Generic_BarebonesV1,
				});
			}
			/// <summary>
			/// None sits in the middle of the list, because the array gives it no special place.
			/// </summary>
			public void EditCardReader(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (CardReaderModel)result.Value, new System.Enum[]
				{
					CardReaderModel.AtechXm35u, CardReaderModel.AtechXm5u, CardReaderModel.AtechDr7, CardReaderModel.AtechEx3u, CardReaderModel.ImageDevice, CardReaderModel.Generic1, CardReaderModel.Generic2, CardReaderModel.None, CardReaderModel.AtechExS3, CardReaderModel.AtechExS3C, CardReaderModel.VirtualXK,
				});
			}
			public void EditAutoRedEyeCorrectionMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (AutoRedEyeCorrectionMode)result.Value, new System.Enum[]
				{
					AutoRedEyeCorrectionMode.Disabled, AutoRedEyeCorrectionMode.EnabledWithPreview, AutoRedEyeCorrectionMode.EnabledWithoutPreview,
				});
			}
			public void EditProductNameUnitOfMeasure(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (ProductNameUnitOfMeasure)result.Value, new System.Enum[]
				{
					ProductNameUnitOfMeasure.Centimeters, ProductNameUnitOfMeasure.Inches,
				});
			}

			public void EditPrintProductChangingMode(object sender, RoutedEventArgs e)
			{
				// The modes are offered in their declared order.
				view.ChooseEnumValues(field, result, (PrintProductChangingMode)result.Value, new System.Enum[]
				{
					PrintProductChangingMode.AllProducts, PrintProductChangingMode.OnlyProductsInCurrentCategory, PrintProductChangingMode.OnlyProductsOfSameOutputProfile, PrintProductChangingMode.Disabled,
				});
			}

			public void EditPrintProductSelectionMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (PrintProductSelectionMode)result.Value, new System.Enum[]
				{
					PrintProductSelectionMode.PhotosSubcategoriesAndPrints, PrintProductSelectionMode.SubcategoriesPhotosAndProducts, PrintProductSelectionMode.SubcategoriesProductsAndPrints, PrintProductSelectionMode.ForceShow, PrintProductSelectionMode.TreeBased, PrintProductSelectionMode.CategorySelect, PrintProductSelectionMode.EasyPrintSelect, PrintProductSelectionMode.CanAddMorePhotosToOrder,
				});
			}

			public void EditIndexPrintImageLabel(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (IndexPrintImageLabel)result.Value, new System.Enum[]
				{
					IndexPrintImageLabel.None, IndexPrintImageLabel.Progressive, IndexPrintImageLabel.FileName,
				});
			}

			public void EditIndexPrintMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (IndexPrintMode)result.Value, new System.Enum[]
				{
					IndexPrintMode.OnSameProduct, IndexPrintMode.OnFixedProduct,
				});
			}

			/// <summary>
			/// Paper types come from the product's default output profile channel. The fallback
			/// applies when there is no product, no channel, or the channel reports no types.
			/// </summary>
			public void EditProductPaperType(object sender, RoutedEventArgs e)
			{
				Product product = view.currentObject as Product;
				List<PaperType> paperTypes = new List<PaperType>();
				if (product != null)
				{
					OutputProfileChannel channel = product.DefaultOutputProfileChannel;
					if (channel != null)
					{
						paperTypes.AddRange(channel.GetPaperTypes());
					}
				}
				// If the channel reports only Undefined, the count is one and no fallback happens.
				// The chooser then offers Manual alone.
				if (paperTypes.Count == 0)
				{
					// The session is disposed when the block ends, so ToList runs the query while
					// it is still open. Distinct stops a type reported by several channels from
					// being listed more than once.
					using (var session = new Session())
					{
						var profiles = DomainHelper.GetOutputProfiles(session);
						paperTypes = profiles.SelectMany(x => x.Channels.SelectMany(y => y.GetPaperTypes()))
							.Distinct()
							.ToList();
					}
				}
				List<System.Enum> supportedPaperTypes = new List<System.Enum>();
				// Manual (no fixed paper) is always the first choice, whatever the channels report.
				supportedPaperTypes.Add(ValnoRa.DiLand.Library.Domain.ProductPaperType.Manual);
				// Example: a channel that reports Undefined and one other paper type gives the
				// chooser two entries, Manual and the converted form of that other type.
				foreach (PaperType paperType in paperTypes)
				{
					// If a channel also reports Undefined (no fixed paper), it is skipped here so it is not listed
					// twice. The other values are mapped from PaperType to ProductPaperType,
					// because the edited value has that type.
					if (paperType != PaperType.Undefined)
					{
						supportedPaperTypes.Add(DomainHelper.ConvertPaperTypeToProductPaperType(paperType));
					}
				}

				view.ChooseEnumValues(field, result, (ProductPaperType)result.Value, supportedPaperTypes.ToArray());
			}

			/// <summary>
			/// Unlike the handlers on either side, this one edits a PaperType directly, with no
			/// conversion to ProductPaperType, and it offers no Manual entry. The source of the
			/// types and the fallback are the same as in EditProductPaperType.
			/// </summary>
			public void EditPaperType(object sender, RoutedEventArgs e)
			{
				Product product = view.currentObject as Product;
				List<PaperType> paperTypes = new List<PaperType>();
				if (product != null)
				{
					OutputProfileChannel channel = product.DefaultOutputProfileChannel;
					if (channel != null)
					{
						paperTypes.AddRange(channel.GetPaperTypes());
					}
				}
				if (paperTypes.Count == 0)
				{
					using (var session = new Session())
					{
						var profiles = DomainHelper.GetOutputProfiles(session);
						paperTypes = profiles.SelectMany(x => x.Channels.SelectMany(y => y.GetPaperTypes()))
							.Distinct()
							.ToList();
					}
				}
				// Undefined is taken out of the list because it is passed separately to
				// ChooseKeyValueValues as the default value.
				if (paperTypes.Contains(PaperType.Undefined))
					paperTypes.Remove(PaperType.Undefined);
				// Each entry pairs a display text with the enum value; the text comes from the
				// paper type's string value.
				List<NameValue<string, PaperType>> supportedPaperTypes = new List<NameValue<string, PaperType>>();
				foreach (PaperType paperType in paperTypes)
				{
					supportedPaperTypes.Add(new NameValue<string, PaperType>(paperType.GetStringValue(), paperType));
				}
				// Undefined is the default value passed here, so the list holds only real paper
				// types.
				view.ChooseKeyValueValues<PaperType>(field, result, PaperType.Undefined, true, supportedPaperTypes.ToArray());
			}

			/// <summary>
			/// Same steps as EditProductPaperType, but the types come from the product's additional
			/// print output profile channel instead of its default one.
			/// </summary>
			public void EditAdditionalPrintProductPaperType(object sender, RoutedEventArgs e)
			{
				Product product = view.currentObject as Product;
				List<PaperType> paperTypes = new List<PaperType>();
				if (product != null)
				{
					OutputProfileChannel channel = product.AdditionalPrintOutputProfileChannel;
					if (channel != null)
					{
						paperTypes.AddRange(channel.GetPaperTypes());
					}
				}
				// As above, the fallback collects the types of all output profiles in a
				// short-lived session and materialises them before it is disposed.
				if (paperTypes.Count == 0)
				{
					using (var session = new Session())
					{
						var profiles = DomainHelper.GetOutputProfiles(session);
						paperTypes = profiles.SelectMany(x => x.Channels.SelectMany(y => y.GetPaperTypes()))
							.Distinct()
							.ToList();
					}
				}
				List<System.Enum> supportedPaperTypes = new List<System.Enum>();
				supportedPaperTypes.Add(ValnoRa.DiLand.Library.Domain.ProductPaperType.Manual);
				foreach (PaperType paperType in paperTypes)
				{
					if (paperType != PaperType.Undefined)
					{
						supportedPaperTypes.Add(DomainHelper.ConvertPaperTypeToProductPaperType(paperType));
					}
				}

				view.ChooseEnumValues(field, result, (ProductPaperType)result.Value, supportedPaperTypes.ToArray());
			}

			/// <summary>
			/// This handler ignores the current object and always looks at every output profile. It
			/// asks each channel for all supported paper types, not just its current ones, and it
			/// adds no Manual entry.
			/// </summary>
			public void EditProductPaperTypes(object sender, RoutedEventArgs e)
			{
				List<PaperType> paperTypes = new List<PaperType>();
				using (var session = new Session())
				{
					var profiles = DomainHelper.GetOutputProfiles(session);
					// If there are no output profiles, the list stays empty and the chooser gets
					// an empty array.
					paperTypes = profiles.SelectMany(x => x.Channels.SelectMany(y => y.GetAllSupportedPaperTypes()))
						.Distinct()
						.ToList();
				}
				// Here Undefined is never offered. The other values are mapped from PaperType to
				// ProductPaperType, the type of the edited value.
				List<System.Enum> supportedPaperTypes = new List<System.Enum>();
				foreach (PaperType paperType in paperTypes)
				{
					if (paperType != PaperType.Undefined)
					{
						supportedPaperTypes.Add(DomainHelper.ConvertPaperTypeToProductPaperType(paperType));
					}
				}
				view.ChooseEnumValues(field, result, (ProductPaperType)result.Value, supportedPaperTypes.ToArray());
			}

			/// <summary>
			/// Three run modes are offered, in the order Manual, Auto, ShellReplacement.
			/// </summary>
			public void EditAppRunMode(object sender, RoutedEventArgs e)
			{
				view.ChooseEnumValues(field, result, (AppRunMode)result.Value, new System.Enum[]
				{
					AppRunMode.Manual, AppRunMode.Auto, AppRunMode.ShellReplacement,
				});
			}

			/// <summary>
			/// The list comes from the printers installed on this machine and is read again on each
			/// click.
			/// </summary>
			public void EditPrinterName(object sender, RoutedEventArgs e)
			{
				List<string> availablePrinters = new List<string>();
				// The empty string is placed first, so the user can pick no printer at all.
				availablePrinters.Add(string.Empty);
				foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
				{
					availablePrinters.Add(printer);
				}
				// The current value is passed as the starting selection; a stored name no longer
				// among the installed printers is still passed unchanged.
				ChooserProcessView choose = new ChooserProcessView(availablePrinters, null, result.Value, false);

				ViewUtils.OpenDialog(
					view,
					header,
					field.HelpMessage,
					choose,
					() =>
					{
						// Choosing the first entry stores an empty string in the field.
						result.Value = choose.SelectedItem.ToString();
					});
			}

			/// <summary>
			/// The offered names are the EnglishName attribute of each country element. The field
			/// stores that English name, not any other key.
			/// </summary>
			public void EditCountry(object sender, RoutedEventArgs e)
			{
				var countries = DomainHelper.GetAllCountries().Select(x => x.Attribute("EnglishName").Value);
				ChooserProcessView choose = new ChooserProcessView(countries, null, result.Value, false);

				ViewUtils.OpenDialog(
					view,
					header,
					field.HelpMessage,
					choose,
					() =>
					{
						result.Value = choose.SelectedItem.ToString();
					});
			}

			public void EditReceiptPrinter(object sender, RoutedEventArgs e)
			{
				// The list of receipt printers is supplied by the view.
				ChooserProcessView choose = new ChooserProcessView(view.GetReceiptPrinters(), null, result.Value, false);

				ViewUtils.OpenDialog(
					view,
					header,
					field.HelpMessage,
					choose,
					() =>
					{
						// The chosen entry is stored as its string form, like the printer and
						// country fields.
						result.Value = choose.SelectedItem.ToString();
					});

			}

			#endregion
		}
	}
}
