/*
 * Lists the products and extra actions a customer can pick at this order step, prices their
 * buttons, and turns the choice into a product selection or a started task. AddOptions builds the
 * options from an event-mode product list or from a presentation category. For products in a
 * category, IsItemVisible calls IsProductVisible, which checks licences, system settings, the
 * output profile and price list rules, and calls IsOutputProfileVisible for the profile.
 * GetUpdatedButtonContentContext then writes price text or a price table into each product button.
 * SelectOption dispatches on the chosen argument, and SelectProduct rechecks channel availability
 * before writing the product into ViewNavigator.ViewState, which every method here reads or
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.Library.PrinterDrivers.FujiDE100;
using Epson_A;
using System.IO;
using System.Windows.Media;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.GarlaRaDigital;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
	/// <summary>
	/// Overrides hooks of SelectOptionViewStep to supply the options, decide which items are
	/// visible, fill button text and handle a choice.
	/// </summary>
	internal class SelectProductViewStep : SelectOptionViewStep {
		/// <summary>
		/// Used as the argument of the search option in AddOptions and matched by string equality
		/// in SelectOption.
		/// </summary>
		const String SearchProducts = "SearchProducts";
		/// <summary>
		/// In SelectCategory, SkipPrintsProduct lets print-only categories skip to a task. In
		/// AddOptions it makes the default category replace the stored one. In SelectProduct,
		/// Continue advances to the next view instead of starting a task.
		/// </summary>
		readonly SelectProductMode mode;

		/// <summary>
		/// Read only in UpdateUI on Kis systems when the step is at the root of navigation.
		/// </summary>
		private bool canGoBack = true;

		/// <summary>
		/// Title holds a localization key, except in the Italian CalmeLioGDO case, which sets
		/// literal text. Kis systems also force the cancel order button hidden.
		/// </summary>
		public SelectProductViewStep(SelectProductMode mode, bool canGoBack = true) {
			if (DiLandApp.Core.SystemSettings.IsLanrenex) {
				Title = "S_Lanrenex_Views_SelectProduct_Title";
			}
			else {
				Title = "S_Views_SelectProduct_Title";
				// This replaces the key set just above and applies only outside Lanrenex.
				if (Lang.LocManager.CurrentLanguage == "it" && DiLandApp.Core.SystemSettings.IsCalmeLioGDO) {
					Title = "Crea il tuo prodotto";
				}
			}
			this.mode = mode;
			if (DiLandApp.Core.SystemSettings.IsKis) {
				this.ForceHideCancelOrderButton = true;
			}
			this.canGoBack = canGoBack;
		}

		/// <summary>
		/// When true and the event contact sheet product has numbering enabled, AddOptions offers
		/// that single product and nothing else.
		/// </summary>
		public bool EventNumbering { get; set; }

		/// <summary>
		/// Builds a whitelist of profile types. When the whitelist is not empty, membership alone
		/// decides and the feature check at the end is never reached. Example: no licences and no
		/// right to create profiles gives {IXVONO, WPS}, so a folder profile returns false. The
		/// feature check decides only when nothing was added.
		/// </summary>
		public static bool IsOutputProfileVisible(OutputProfile outputProfile) {
			// Membership is tested on the exact runtime type, so a subclass of a listed type is
			// not matched.
			var outputProfileTypes = new HashSet<Type>();

			// Without the right to create output profiles, IXVONO and WPS profiles are whitelisted.
			// This also means every other profile type is hidden from then on.
			if (!DiLandApp.Core.SystemSettings.CanCreateNewOutputProfiles) {
				outputProfileTypes.Add(typeof(IxvonoOutputProfile));
				outputProfileTypes.Add(typeof(ValnoRa.DiLand.Library.Domain.OutputProfiles.WPS.WPSOutputProfile));
			}

			if (DiLandApp.Core.LicensedFeatures.IxvonoOutputProfile) {
				// DiLandOutputProfile joins the whitelist with each of the three licensed kinds.
				// IsProductVisible later checks which kind a DiLand channel stands for.
				outputProfileTypes.Add(typeof(DiLandOutputProfile));
				outputProfileTypes.Add(typeof(IxvonoOutputProfile));
			}

			if (DiLandApp.Core.LicensedFeatures.CitizenOutputProfile) {
				outputProfileTypes.Add(typeof(DiLandOutputProfile));
				outputProfileTypes.Add(typeof(CitizenOutputProfile));
			}

			if (DiLandApp.Core.LicensedFeatures.WindowsPrinterOutputProfile) {
				outputProfileTypes.Add(typeof(DiLandOutputProfile));
				outputProfileTypes.Add(typeof(WindowsPrinterOutputProfile));
			}

			// Example: a Citizen licence alone, with the right to create profiles, gives {DiLand,
			// Citizen}, and a Windows printer profile is hidden.
			if (outputProfileTypes.Count > 0) {
				return outputProfileTypes.Contains(outputProfile.GetType());
			}

			if (!DiLandApp.Core.Features.IsTypeSupported(outputProfile.GetType())) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs a chain of checks in which the first failing one hides the product. The product
		/// needs a default channel with an output profile, or it is never shown. In PhotoBook Plus
		/// D mode, the channel's own flag decides and the price list visibility is not consulted.
		/// In Qualanex TE mode, only the profile type list below decides, and all later checks are
		/// skipped.
		/// </summary>
		public static bool IsProductVisible(Product p, OrderViewState state) {
			// The product's computed visibility and the order summary are checked first, and
			// neither needs a channel.
			if (!p.ComputedVisible) {
				return false;
			}
			if (!state.IsProductVisibleByCurrentOrderSummary(p)) {
				return false;
			}
			// This value is kept and reused by the Qualanex TE branch, which tests it for null
			// itself.
			OutputProfileChannel channel = p.DefaultOutputProfileChannel;
			// A channel with a non-Normal paper media type hides the product unless paper media
			// types are supported. A null channel passes.
			if (channel != null && channel.PaperMediaType != PaperMediaType.Normal && !DiLandApp.Core.Features.SupportsPaperMediaTypes) {
				return false;
			}

			// The cast gives null for products that are not passport photo products, so the
			// licence check below applies only to those.
			IPassportPhotoProduct passportPhotoProduct = p as IPassportPhotoProduct;
			// Biometric passport products need the bio licence, except on AlviVik systems.
			if ((passportPhotoProduct != null) && !DiLandApp.Core.SystemSettings.IsAlviVik && passportPhotoProduct.IsBioProductInterface && !DiLandApp.Core.IsBioLicensed) {
				return false;
			}

			// Collects product types to hide while the licence checks run. The set is tested once,
			// after all additions, by exact type.
			var products = new HashSet<Type>();
			// QuickBook products stay visible if either the QuickBook or the CreativeDesign
			// licence is present.
			if (!DiLandApp.Core.LicensedFeatures.QuickBook && !DiLandApp.Core.LicensedFeatures.CreativeDesign) {
				products.Add(typeof(QuickBookProduct));
			}

            var defaultChannel = p.DefaultOutputProfileChannel;

			// An is-test, so a null channel passes here and is caught by the null checks further
			// down.
			if (!DiLandApp.Core.LicensedFeatures.GarlaRaDigital && defaultChannel is GarlaRaDigitalOutputProfileChannel) {
				return false;
			}

			// PhotoBook Plus D hides plain print and passport photo products, matched by exact
			// type.
			if (DiLandApp.Core.SystemSettings.IsPhotoBookPlusD) {
				products.Add(typeof(PrintProduct));
				products.Add(typeof(PassportPhotoProduct));
			}

			// Without CreativeDesign, any product in Creative design mode returns at once. The
			// card, calendar and poster types are queued for the type test.
			if (!DiLandApp.Core.LicensedFeatures.CreativeDesign) {
				if (p.DesignMode == ProductDesignMode.Creative) {
					return false;
				}

				products.Add(typeof(SingleSidePhotoCardProduct));
				products.Add(typeof(DoubleSidePhotoCardProduct));
				products.Add(typeof(FoldedCardProduct));
				products.Add(typeof(DalvoVikCalendarProduct));
				products.Add(typeof(PosterProduct));
				products.Add(typeof(CollagePosterProduct));

				// Folded books are hidden only when the CreativeDesign licence is missing and the
				// FoldedBookProduct feature is off.
				if (!DiLandApp.Core.Features.FoldedBookProduct) {
					products.Add(typeof(FoldedBookProduct));
				}
			}


			// Example: without CreativeDesign, a PosterProduct in a non-Creative design mode
			// passes the check above but is rejected here.
			if (products.Contains(p.GetType())) {
				return false;
			}

			// The null checks come after the paper and Talmetia checks above. Those earlier
			// checks either null-check the channel or use an is-test, so a null channel still
			// reaches this point.
			if (p.DefaultOutputProfileChannel == null) {
				return false;
			}

			// A channel without a profile cannot be routed, so the product is hidden before the
			// profile whitelist is consulted.
			if (p.DefaultOutputProfileChannel.OutputProfile == null) {
				return false;
			}

			if (!IsOutputProfileVisible(p.DefaultOutputProfileChannel.OutputProfile)) {
				return false;
			}

            // Qualanex TE returns here, so the Rikorda, ALVOVEX, printer driver, availability,
            // licence and price list rules below never apply to it.
            if(DiLandApp.Core.SystemSettings.IsQualanexTE) {
                // Qualanex TE accepts only these four profile types, compared by exact type of the
                // profile and not of the channel.
                var supportedChannels=new List<Type>();
                supportedChannels.Add(typeof(FolderOutputProfile));
                supportedChannels.Add(typeof(IxvonoOutputProfile));
                supportedChannels.Add(typeof(WindowsPrinterOutputProfile));
                supportedChannels.Add(typeof(PrinterDriverOutputProfile));
                return channel != null && channel.OutputProfile!=null && supportedChannels.Contains(channel.OutputProfile.GetType());
            }

			// Limited Rikorda installs keep only IXVONO and LuminSys channels.
			if (DiLandApp.Core.IsRikordaLimited && !(p.DefaultOutputProfileChannel is IxvonoOutputProfileChannel) && !(p.DefaultOutputProfileChannel is LuminSysOutputProfileChannel)) {
				return false;
			}

			if (!DiLandApp.Core.LicensedFeatures.AlvovexOutputProfile && p.DefaultOutputProfileChannel is AlvovexOutputProfileChannel) {
				return false;
			}

            // Null for any profile that is not a printer driver profile. The value is reused by
            // the Epson and Fuji rule below.
            var pd = p.DefaultOutputProfileChannel.OutputProfile as PrinterDriverOutputProfile;
            if (pd != null) {
                var driver = pd.GetPrinterDriver();
                // The D1000 and D500 drivers each need their own feature flag, even when general
                // Epson and Fuji support is on.
                if (driver is SLD1000PrinterDriver && !DiLandApp.Core.Features.EpsonD1000) {
                    return false;
                }

                if (driver is SLD500PrinterDriver && !DiLandApp.Core.Features.EpsonD500) {
                    return false;
                }
                
                // Without general Epson and Fuji support, all six listed driver types hide the
                // product.
                if(!DiLandApp.Core.SupportsEpsonAndFujiPrinters) {
                    if(driver is SLD700PrinterDriver) {
                        return false;
                    }

                    if(driver is SLD800PrinterDriver) {
                        return false;
                    }
                    if(driver is SLD1000PrinterDriver) {
                        return false;
                    }
                    
					if(driver is SLD500PrinterDriver) {
						return false;
					}
					
					if(driver is DX100PrinterDriver) {
                        return false;
                    }

                    if(driver is FujiDE100PrinterDriver) {
                        return false;
                    }
                }
            }

            // The reverse rule: only the six listed drivers may remain. A profile that is not a
            // printer driver leaves the flag false. Example: a folder profile gives pd == null, so
            // the product is hidden.
            if(DiLandApp.Core.SystemSettings.SupportsOnlyEpsonAndFujiPrinters) {
                bool oneIsSupported = false;
                if(pd != null) {
                    var driver = pd.GetPrinterDriver();
                    oneIsSupported |= driver is SLD700PrinterDriver;
                    oneIsSupported |= driver is SLD800PrinterDriver;
                    oneIsSupported |= driver is SLD1000PrinterDriver;
                    oneIsSupported |= driver is SLD500PrinterDriver;
                    oneIsSupported |= driver is DX100PrinterDriver;
                    oneIsSupported |= driver is FujiDE100PrinterDriver;
                }

                if(!oneIsSupported) {
                    return false;
                }
            }

            // Asks the output profile monitor about this channel's Oid, but only when availability
            // has to be verified.
            if(DiLandApp.Core.HasToVerifyOutputProfileAvailability() && !OutputProfileMonitor.IsOutputProfileChannelVisible(p.DefaultOutputProfileChannel.Oid)) {
                return false;
            }

			// When any of the IXVONO, Citizen or Windows printer licences is present, the product
			// must route to one of the licensed kinds. It can do so either directly or through a
			// DiLand channel. The DiLand channel's OriginalOutputProfileType must match the
			// profile class name, ignoring case.
			if (DiLandApp.Core.LicensedFeatures.IxvonoOutputProfile ||
				DiLandApp.Core.LicensedFeatures.CitizenOutputProfile ||
				DiLandApp.Core.LicensedFeatures.WindowsPrinterOutputProfile) {

				// Starts false. Each licensed kind may set it, and one match is enough.
				bool supported = false;
				var ixvonoOpc = p.DefaultOutputProfileChannel as IxvonoOutputProfileChannel;

				// Null unless the default channel is a DiLand channel. Example: with IXVONO and
				// Citizen licences both present, a DiLand channel recorded as Citizen passes
				// through the Citizen branch alone.
				var dilandOpc = p.DefaultOutputProfileChannel as DiLandOutputProfileChannel;

				if (DiLandApp.Core.LicensedFeatures.IxvonoOutputProfile) {
					if (p.DefaultOutputProfileChannel is IxvonoOutputProfileChannel) {
						supported = true;
					}
					else
						if (dilandOpc != null && string.Equals(dilandOpc.OriginalOutputProfileType, typeof(IxvonoOutputProfile).Name, StringComparison.OrdinalIgnoreCase)) {
							supported = true;
						}
				}

				if (DiLandApp.Core.LicensedFeatures.CitizenOutputProfile) {
					if (p.DefaultOutputProfileChannel is CitizenOutputProfileChannel) {
						supported = true;
					}
					else
						if (dilandOpc != null && string.Equals(dilandOpc.OriginalOutputProfileType, typeof(CitizenOutputProfile).Name, StringComparison.OrdinalIgnoreCase)) {
							supported = true;
						}
				}

				if (DiLandApp.Core.LicensedFeatures.WindowsPrinterOutputProfile) {
					if (p.DefaultOutputProfileChannel is WindowsPrinterOutputProfileChannel) {
						supported = true;
					}
					else
						if (dilandOpc != null && string.Equals(dilandOpc.OriginalOutputProfileType, typeof(WindowsPrinterOutputProfile).Name, StringComparison.OrdinalIgnoreCase)) {
							supported = true;
						}
				}
				if (!supported) {
					return false;
				}
			}

            // The product type must also be supported by the feature set, after all channel rules
            // have passed.
            if (!DiLandApp.Core.Features.IsTypeSupported(p.GetType())) {
                return false;
            }

            if (DiLandApp.Core.SystemSettings.IsPhotoBookPlusD) {
                return p.DefaultOutputProfileChannel.IsAvailableInPhotoBookPlusD;
            }

			// The rule must match both the order's price list and its photo source. The first
			// match wins.
			ProductVisibility productVisibility = p.Visibilities.FirstOrDefault(v => (v.PriceList == state.Order.PriceList) && (v.PhotoSource == state.Order.PhotoSource));

			// No matching rule means visible. A matching rule needs Activated and Visible both
			// true, so Activated true with Visible false hides the product.
			return (productVisibility == null) || (productVisibility.Activated && productVisibility.Visible);
		}

		/// <summary>
		/// Navigating back to this step re-enables disability mode, which product selection and the
		/// print-only skip switch off.
		/// </summary>
		public override bool DisplayGoingBack() {
			ViewNavigator.ViewState.CanEnterDisabilityMode = true;
			return base.DisplayGoingBack();
		}

		/// <summary>
		/// Clears any 3D or Doc2Print product left from an earlier choice in SelectOption. The step
		/// number is 3 when photos are already loaded and 1 otherwise.
		/// </summary>
		public override void PassThrough() {
			base.PassThrough();
			ViewNavigator.ViewState.Product3d = null;
			ViewNavigator.ViewState.Doc2PrintProduct = null;
			if (ViewNavigator.ViewState.HasPhotosLoaded) {
				ViewNavigator.ViewState.StepNumber = 3;
			}
			else {
				ViewNavigator.ViewState.StepNumber = 1;
			}
			ViewNavigator.ViewState.StepDescription = "S_Lanrenex_selezioneServizio";
		}

		/// <summary>
		/// Acts only on Kis systems inside a LanrenexOrderView. The defaults come first, then the
		/// root overrides, then the disability rule, so the later rules win.
		/// </summary>
		public override void UpdateUI() {
			if (DiLandApp.Core.SystemSettings.IsKis) {
				LanrenexOrderView orderView = View.FindAncestor<LanrenexOrderView>();
				if (orderView != null) {
					orderView.CancelButtonVisibility = System.Windows.Visibility.Visible;
					orderView.ShowPriceList = false;
					// At the root the price list is shown. When going back is not allowed, cancel
					// is collapsed unless Moneygram is enabled.
					if (this.IsInRoot()) {
						orderView.ShowPriceList = true;
						if (!this.canGoBack) {
							orderView.CancelButtonVisibility = System.Windows.Visibility.Collapsed;
							if (DiLandApp.Core.Settings.IsMoneygramEnabled) {
								orderView.CancelButtonVisibility = System.Windows.Visibility.Visible;
							}
						}
					}
					// Applied last, so cancel is shown whenever the language cannot be chosen and
					// disability mode is on, whatever was set above.
					if (!DiLandApp.Core.Settings.CanSelectLanguage && this.ViewNavigator.ViewState.Disability) {
						orderView.CancelButtonVisibility = System.Windows.Visibility.Visible;
					}
				}
			}
		}

		/// <summary>
		/// Arguments that are not presentation categories go straight to the base class. The
		/// previous-view button flag is reset on every call.
		/// </summary>
		internal override bool SelectCategory(Option option) {
			var category = option.Argument as PresentationCategory;
            this.ForceHideActivatePreviousViewButton = false;
            if(category!=null) {
                // Runs before the category is stored. It does nothing outside Fotomagiche.
                this.TryToSetUpCurrentProduct(category);
                bool shouldPassThrough = false;
                this.ViewNavigator.ViewState.Category = category;

                if(DiLandApp.Core.Settings.PrintProductChangingMode == PrintProductChangingMode.Disabled) {
                                        this.ViewNavigator.ViewState.Category = category;

                }

				// Any of the three conditions below keeps the base handling. Example: TreeBased
				// selection with a category that holds subcategories goes to base.
				if (DiLandApp.Core.SelectPrintProductsBeforePhotos) {
					shouldPassThrough = true;
				}

				if (DiLandApp.Core.Settings.PrintProductSelectionMode == PrintProductSelectionMode.ForceShow) {
					shouldPassThrough = true;
				}

				if (DiLandApp.Core.Settings.PrintProductSelectionMode == PrintProductSelectionMode.TreeBased && category.ContainsCategories) {
					shouldPassThrough = true;
				}

				// The skip applies only when no pass-through condition held, the mode is
				// SkipPrintsProduct and the category holds only print products. The task starts
				// with no product selected, and false is returned without calling base.
				if (!shouldPassThrough && this.mode == SelectProductMode.SkipPrintsProduct && category.ContainsOnlyPrintProducts) {
                    
					this.ViewNavigator.ViewState.CanEnterDisabilityMode = false;

					this.ViewNavigator.ViewState.IsProductSelected = false;
                    this.ViewNavigator.ViewState.Category = category;
					this.ViewNavigator.StartTask(new NewtOrderWithoutPrintProductViewTask(), false, true);
					return false;
				}
			}
			
			return base.SelectCategory(option);
		}

        /// <summary>
        /// Sources are tried in order, and the first that yields options ends the method: numbered
        /// event product, then the event-mode product list, then a presentation category with extra
        /// actions.
        /// </summary>
        protected override void AddOptions(Action<Option> add) {
            if(this.EventNumbering) {
                var settings = Settings.GetSettings(this.ViewNavigator.ViewState.UnitOfWork);
                if(settings.EventContactSheetProduct.EventNumberingEnabled) {
                    add(new Option(new ButtonContentContext(), settings.EventContactSheetProduct));
                    return;
                }
            }

            // GetProductsByContext returns an empty list outside Event mode, so the category
            // branch is the usual path.
            var products = this.GetProductsByContext();
            if(products != null && products.Count > 0) {
                this.AddOptionsFromProductList(products, add);
            }
            else {
                // PhotoBook Plus D sets Visible on every product in the unit of work before the
                // category options are built.
                if(DiLandApp.Core.SystemSettings.IsPhotoBookPlusD) {
                    foreach(var prod in this.ViewNavigator.ViewState.UnitOfWork.GetAllProducts()) {
                        prod.Visible = true;
                    }
                }

                // Museum kiosk mode has its own default category. This value is also compared
                // below to decide whether the extra actions appear.
                var defaultCategory = DiLandApp.Core.Settings.KioskMode == KioskMode.Museum ? Settings.GetSettings(this.ViewNavigator.ViewState.UnitOfWork).MuseumModeDefaultPresentationCategory : Settings.GetSettings(this.ViewNavigator.ViewState.UnitOfWork).DefaultProductPresentationCategory;

                PresentationCategory categoryToShow;
                // A category chosen earlier is reused, except in SkipPrintsProduct mode, which
                // always shows the default category.
                if(this.ViewNavigator.ViewState.Category != null && this.mode != SelectProductMode.SkipPrintsProduct) {
                    categoryToShow = this.ViewNavigator.ViewState.Category;
                }
                else {
                    categoryToShow = defaultCategory;
                }

				var state = this.ViewNavigator.ViewState;

				// With a paper media type filter set, product links keep only matching products.
				// Every other item passes, and IsItemVisible still applies.
				this.AddOptionsFromPresentationCategory(add, categoryToShow, (obj) => {
                    var productLink = obj as ProductPresentationLink;
                    if(state.FilterByPaperMediaType.HasValue) {
                        if(productLink != null) {
                            return productLink.Product.PaperMediaType == state.FilterByPaperMediaType.Value;
                        }
                    }
                    return true;
                });

                // The search button appears only on the default category, and only when
                // GetAllChildrenByType finds more than ten product links. Auto-forward is turned
                // off for it.
                if(DiLandApp.Core.Settings.DisplaySeachProductsOption && categoryToShow==defaultCategory && defaultCategory.GetAllChildrenByType<ProductPresentationLink>(false).Count>10) {
                    
				    add(new Option("SearchProductsButtonStyle", SearchProducts) { SupportsAutoForward = false });
			    }

				// Once the order summary has lines, no further actions are added: no burning, no
				// external programs and no releases. The same summary check appears again below
				// for Solnovex and web orders, and each of those returns early.
				if ((DiLandApp.Core.Settings.AddNonDigitalOperationsInProductCategories || DiLandApp.Core.SystemSettings.AddNonDigitalOperationsInProductCategories) &&
					OrderSummaryHelper.GetOrderSummary(this.ViewNavigator.ViewState, false).Lines.Count > 0) {
					return;
				}

				// Burn and archive actions appear only on the default category, each only when its
				// price is above zero.
				if (DiLandApp.Core.Settings.AddNonDigitalOperationsInProductCategories || DiLandApp.Core.SystemSettings.AddNonDigitalOperationsInProductCategories) {
					if (categoryToShow == defaultCategory) {
						var settings = Settings.GetSettings(null);
						if (settings.BurnRemovableDevicesProductPrice > 0m) {
							add(new Option("BurnRemovableDevicesButtonStyle", new BurnRemovableDevicesViewTask()));
						}
						
						if (settings.BurnSelectedPhotosProductPrice > 0m) {
							add(new Option("BurnSelectedPhotosButtonStyle", new BurnSelectedPhotosViewTask()));
						}

						if (settings.ArchiveToUsbSelectedPhotosProductPrice > 0m) {
							add(new Option("ArchiveToUsbSelectedPhotosButtonStyle", new ArchiveToUsbSelectedPhotosViewTask()));
						}

						// The program path must be set and the file must exist. The file name
						// without its extension is the default passed to OrDefault for the title.
						// A missing custom icon falls back to the bundled image.
						if (!string.IsNullOrEmpty(DiLandApp.Core.Settings.ExternalProgramPath) && File.Exists(DiLandApp.Core.Settings.ExternalProgramPath)) {
							add(new Option(new ButtonContentContext() { Title = DiLandApp.Core.Settings.ExternalProgramName.OrDefault(Path.GetFileNameWithoutExtension(DiLandApp.Core.Settings.ExternalProgramPath)), Icon = DiLandApp.Core.FileSystemEntries.ExternalProgramIconFile.FullName.GetBitmapImageOrNull() ?? GetImageHelper.GetImage("Icons", "ExternalProgram.png") }, new ExternalProgramViewTask(DiLandApp.Core.Settings.ExternalProgramPath)));
						}
					}
				}

                // These actions also require the default category.
                if(categoryToShow==defaultCategory) {
                    if(DiLandApp.Core.Settings.EasyPrintPlusEnabled && DiLandEasyPrintPlusHelper.IsInstalled()) {
                        add(new Option(new ButtonContentContext() { Title = DiLandApp.Core.Settings.EasyPrintPlusProgramName.OrDefault("PhotoSì Retail Solution"), Icon = DiLandApp.Core.FileSystemEntries.EasyPrintPlusProgramIconFile.FullName.GetBitmapImageOrNull() ?? GetImageHelper.GetImage("Icons", "EasyPrintPlus.png") }, new EasyPrintPlusViewTask()));
                    }

                    // With order lines present this returns, which also skips the web release
                    // option after it.
                    if(DiLandApp.Core.Settings.IsSolnovexConfigured) {
                        if(OrderSummaryHelper.GetOrderSummary(this.ViewNavigator.ViewState, false).Lines.Count > 0) {
                            return;
                        }

                        add(new Option("ReleaseSolnovexOrderButtonStyle", new ReleaseSolnovexOrderViewTask()));
                    }

					// Added only when the order summary is empty, as with the Solnovex release
					// above.
					if (DiLandApp.Core.Settings.IsDiLandWebProcessConfirmationEnabled) {
						if (OrderSummaryHelper.GetOrderSummary(this.ViewNavigator.ViewState, false).Lines.Count > 0) {
							return;
						}
						add(new Option("ReleaseWebOrderButtonStyle", new ReleaseDiLandWebOrderViewTask()));
					}
                }
            }
		}

		protected override int GetMaxOptionsPerPage() {
			return base.GetMaxOptionsPerPage();
		}

		/// <summary>
		/// A localization key, not display text.
		/// </summary>
		protected override string GetMessageWhenNoOptions() {
			return "S_SelectProduct_MessageWhenNoOptions";
		}

        /// <summary>
        /// PrintTool and Brameren Lab show a refresh action that restarts the task instead of the
        /// plain message.
        /// </summary>
        protected override FrameworkElement GetOrderContentWhenNoOptions() {
            if(DiLandApp.Core.SystemSettings.IsPrintToolOrBramerenLab) {
                const string message = "S_SelectProduct_PrintTool_MessageWhenNoOptions";

                var operations = new List<NextOperationItem>();

                // Restarting the task rebuilds the options, so products that become visible later
                // can appear.
                operations.Add(new NextOperationItem("S_SelectOption_Refresh", () => {
                    this.ViewNavigator.RestartTask();
                }));

                return new NextOperationView(null, message, operations);
            }

            return base.GetOrderContentWhenNoOptions();
        }

        /// <summary>
        /// Fills the button text with prices, but only for product links that have no content yet.
        /// None mode and an empty price list leave the context unchanged.
        /// </summary>
        protected override ButtonContentContext GetUpdatedButtonContentContext(PresentationItem sourceItem, ButtonContentContext defaultContext) {
            // Only product links whose button has no content are processed. Any other item returns
            // its context unchanged.
            if(sourceItem is ProductPresentationLink && string.IsNullOrEmpty(defaultContext.Content)) {
                var prod = ((ProductPresentationLink)sourceItem).Product;
                
                var state = this.ViewNavigator.ViewState;
                var order = state.Order;

                // The PrintTool description stays as content when the mode is None or there are no
                // prices. Otherwise the price text set later replaces it.
                if(DiLandApp.Core.SystemSettings.IsPrintToolOrBramerenLab) {
                    defaultContext.Content = prod.GetPrintToolDefaultDescription();
                }

                // Resolves the price display mode. A product set to Default inherits the settings
                // value, and Default there means AllPrices. VeryHome clients always use MinPrice.
                var visualizationMode = prod.PriceVisualizationMode;
                if(visualizationMode == ProductPriceVisualizationMode.Default) {
                    visualizationMode = Settings.GetSettings(prod.Session).ProductPriceVisualizationMode;
                    if(visualizationMode == ProductPriceVisualizationMode.Default) {
                        visualizationMode = ProductPriceVisualizationMode.AllPrices;
                    }
                }

                // Applied after the settings are resolved, so VeryHome clients never reach the
                // None early return.
                if(DiLandApp.Core.SystemSettings.IsVeryHomeClient) {
                    visualizationMode = ProductPriceVisualizationMode.MinPrice;
                }

                if(visualizationMode == ProductPriceVisualizationMode.None) {
                    return defaultContext;
                }

                // Price tiers come from the order's price list for this product and the order's
                // photo source.
                var detailList = order.PriceList.GetProductPriceDetails(prod, order.PhotoSource).ToList();
                if(detailList.Count == 0) {
                    return defaultContext;
                }

                // Wraps the whole price text. Only the MinPrice and MaxPrice branches replace it
                // with a localized pattern.
                var priceDescriptionPattern = "{0}";

                var quantityPrefix = string.Empty;

                var hasMultiplePricePoints = detailList.Count > 1;

                // With several price tiers, MinPrice and MaxPrice keep one tier. It is ranked by the
                // price the product is charged by: per order line, else per page, else per image.
                // FirstPrice keeps the first tier as listed. Any other mode keeps all tiers, each
                // prefixed with its starting quantity.
                if(hasMultiplePricePoints) {
                    if(visualizationMode == ProductPriceVisualizationMode.MinPrice) {
                        if(prod.SupportsPricesPerOrderLine) {
                            // Example: tiers charged 5, 3 and 4 per order line keep the tier at 3
                            // for MinPrice and the tier at 5 for MaxPrice. OrderBy is stable, so
                            // among equal prices First takes the earliest listed and Last takes
                            // the latest.
                            detailList = new List<ProductPriceDetail>() { detailList.OrderBy(p => p.PricePerQuantity).First() };
                        }
                        else if(prod.SupportsPricesPerPage) {
                            detailList = new List<ProductPriceDetail>() { detailList.OrderBy(p => p.PricePerPage).First() };
                        }
                        else {
                            detailList = new List<ProductPriceDetail>() { detailList.OrderBy(p => p.PricePerImage).First() };
                        }

                        priceDescriptionPattern = state.LocManager.GetString("S_Views_SelectProduct_MinPricePattern");
                    }
                    else if(visualizationMode == ProductPriceVisualizationMode.MaxPrice) {
                        if(prod.SupportsPricesPerOrderLine) {
                            detailList = new List<ProductPriceDetail>() { detailList.OrderBy(p => p.PricePerQuantity).Last() };
                        }
                        else if(prod.SupportsPricesPerPage) {
                            detailList = new List<ProductPriceDetail>() { detailList.OrderBy(p => p.PricePerPage).Last() };
                        }
                        else {
                            detailList = new List<ProductPriceDetail>() { detailList.OrderBy(p => p.PricePerImage).Last() };
                        }

                        priceDescriptionPattern = state.LocManager.GetString("S_Views_SelectProduct_MaxPricePattern");
                    }
                    else if(visualizationMode == ProductPriceVisualizationMode.FirstPrice) {
                        detailList = new List<ProductPriceDetail>() { detailList.First() };
                    }
                    else {
                        // The remaining modes keep all tiers, and each line then starts with the
                        // tier's starting quantity.
                        quantityPrefix = state.LocManager.GetString("S_Views_SelectProduct_QuantityPrefixPattern");
                    }
                }

                var pricesText = string.Empty;
                // Each tier becomes one line of text whose parts are joined with " + ", and the
                // lines are separated by newlines.
                foreach(var priceDetail in detailList) {
                    var descriptions = new List<string>();

                    var ppQuantityPrefix = string.Empty;
                    if(!string.IsNullOrEmpty(quantityPrefix)) {
                        // Example: with a prefix pattern like "from {0}", a tier starting at 10
                        // prefixes its charged price with that text and a trailing space.
                        ppQuantityPrefix = string.Format(quantityPrefix, priceDetail.FromQuantity) + " ";
                    }

                    var pricePerPagePattern = "{0}";
                    var pricePerOrderLinePattern = "{0}";
                    var pricePerImagePattern = state.LocManager.GetString("S_Views_SelectProduct_PricePerImagePattern");
                    var servicePattern = state.LocManager.GetString("S_Views_SelectProduct_ServicePattern");

                    // Only the price kind the product is charged by gets the quantity prefix.
                    // Per-page prices use the localized per-page pattern only for order-line
                    // products and otherwise show the bare amount.
                    if(prod.SupportsPricesPerOrderLine) {
                        pricePerPagePattern = state.LocManager.GetString("S_Views_SelectProduct_PricePerPagePattern");
                        pricePerOrderLinePattern = ppQuantityPrefix + pricePerOrderLinePattern;
                    }
                    else if(prod.SupportsPricesPerPage) {
                        pricePerPagePattern = ppQuantityPrefix + pricePerPagePattern;
                    }
                    else {
                        pricePerImagePattern = ppQuantityPrefix + pricePerImagePattern;
                    }

                    // Each price kind above zero adds one part, and zero amounts are left out. "C"
                    // formats with the current culture's currency.
                    if(priceDetail.PricePerQuantity > 0) {
                        descriptions.Add(string.Format(pricePerOrderLinePattern, priceDetail.PricePerQuantity.ToString("C")));
                    }

                    if(priceDetail.PricePerPage > 0) {
                        // LanleDor wording for per-page tiers. The first tier reads "up to" the
                        // next tier's FromQuantity minus one; tiers starting at 1 and 11 give "up
                        // to 10". The other tiers read "over" their FromQuantity. When MinPrice,
                        // MaxPrice or FirstPrice has kept a single tier, Count is 1 and the plain
                        // pattern is used.
                        if(DiLandApp.Core.SystemSettings.SupportsLanleDor && detailList.Count > 1 && !prod.SupportsPricesPerOrderLine) {
                            if(priceDetail == detailList.First()) {
                                var upToPage = detailList[detailList.IndexOf(priceDetail) + 1].FromQuantity - 1;

                                descriptions.Add(Lang.LocManager.GetString("S_Views_SelectProduct_KIS_PricePerPagePattern_UpTo", upToPage, priceDetail.PricePerPage.ToString("C")));
                            }
                            else {
                                descriptions.Add(Lang.LocManager.GetString("S_Views_SelectProduct_KIS_PricePerPagePattern_Over", priceDetail.FromQuantity, priceDetail.PricePerPage.ToString("C")));
                            }
                        }
                        else {
                            descriptions.Add(string.Format(pricePerPagePattern, priceDetail.PricePerPage.ToString("C")));
                        }
                    }

                    if(priceDetail.PricePerImage > 0) {
                        descriptions.Add(string.Format(pricePerImagePattern, priceDetail.PricePerImage.ToString("C")));

                    }

                    if(priceDetail.FixFee > 0) {
                        descriptions.Add(string.Format(servicePattern, priceDetail.FixFee.ToString("C")));
                    }

                    if(!string.IsNullOrEmpty(pricesText)) {
                        pricesText += Environment.NewLine;
                    }

                    pricesText += string.Join(" + ", descriptions.ToArray());
                }

                // The table form applies to the listed languages only. It is not used for products
                // priced both per order line and per page, and it needs more than one tier.
                var supportsCustomPrintlandControl = new string[] { "it", "en", "de", "pt", "es" }.Contains(state.Language);

                if(prod.SupportsPricesPerOrderLine && prod.SupportsPricesPerPage) {
                    supportsCustomPrintlandControl = false;
                }

                if(supportsCustomPrintlandControl && detailList.Count > 1) {
                    // The table is used only when some tier has a service fee. Prices gets three
                    // header entries, then three entries per tier: quantity, price, and fee or
                    // "-". Two tiers give 3 + 6 = 9 entries, and a price description adds three
                    // more at the front.
                    if(detailList.Any(x => x.FixFee > 0)) {
                        defaultContext.Prices.Add(" " + Lang.LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_FromQuantity") + " ");
                        defaultContext.Prices.Add(" " + Lang.LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_Price") + " ");
                        defaultContext.Prices.Add(" " + Lang.LocManager.GetString("S_Texts_ServiceFee") + " ");
                        foreach(var priceDetail in detailList) {
                            defaultContext.Prices.Add(priceDetail.FromQuantity.ToString());
                            // Order-line products show the per-quantity price, wrapped in the
                            // minimum price pattern when the tier also has a per-page price. Other
                            // products show the per-page price.
                            if(prod.SupportsPricesPerOrderLine) {
                                if(priceDetail.PricePerPage > 0) {
                                    defaultContext.Prices.Add(Lang.LocManager.GetString("S_Views_SelectProduct_MinPricePattern", priceDetail.PricePerQuantity.ToString("C")));
                                }
                                else {
                                    defaultContext.Prices.Add(priceDetail.PricePerQuantity.ToString("C"));
                                }
                            }
                            else {
                                defaultContext.Prices.Add(priceDetail.PricePerPage.ToString("C"));
                            }
                            if(priceDetail.FixFee > 0) {
                                defaultContext.Prices.Add(priceDetail.FixFee.ToString("C"));
                            }
                            else {
                                defaultContext.Prices.Add("-");
                            }
                        }

                        if(detailList.Count > 1 && prod.PriceDescription.HasContent()) {
                            defaultContext.Prices.Insert(0, string.Empty);
                            defaultContext.Prices.Insert(1, prod.PriceDescription);
                            defaultContext.Prices.Insert(2, string.Empty);
                        }
                    }
                    else {
                        // With no fees, the table form falls back to the text built above, led by
                        // the price description when there are several tiers.
                        defaultContext.Content = string.Format(priceDescriptionPattern, pricesText);
                        if(detailList.Count > 1 && prod.PriceDescription.HasContent()) {
                            defaultContext.Content = prod.PriceDescription + Environment.NewLine + defaultContext.Content;
                        }
                    }

                    // In the fee table case Content was not set above, so the shipping suffix
                    // follows whatever Content already held.
                    if(prod.GetAllShippingMethods().Count > 0) {
                        defaultContext.Content = defaultContext.Content + " + " + Lang.LocManager.GetString("S_Views_SelectProduct_ShippingCost");
                    }

                }
                else {
                    // One tier, another language, or a product priced both per order line and per
                    // page: the plain text form is used.
                    defaultContext.Content = string.Format(priceDescriptionPattern, pricesText);
                    if(detailList.Count > 1 && prod.PriceDescription.HasContent()) {
                        defaultContext.Content = prod.PriceDescription + Environment.NewLine + defaultContext.Content;
                    }
                    if(prod.GetAllShippingMethods().Count > 0) {
                        defaultContext.Content = defaultContext.Content + " + " + Lang.LocManager.GetString("S_Views_SelectProduct_ShippingCost");
                    }
                }
            }

            return defaultContext;
        }

        /// <summary>
        /// ItemProduct entries are never listed, and product links go through the full
        /// IsProductVisible chain. 3D products are hidden while products are being added. Anything
        /// else is left to the base class.
        /// </summary>
        protected override bool IsItemVisible(PresentationItem item) {
            if(item is ItemProduct) {
                return false;
            }

            var productLink = item as ProductPresentationLink;

            if(productLink != null) {
                return SelectProductViewStep.IsProductVisible(productLink.Product, this.ViewNavigator.ViewState);
            }
            else if(item is Product3d && this.ViewNavigator.ViewState.IsAddingProducts) {
                return false;
            }

            return base.IsItemVisible(item);
        }

		/// <summary>
		/// The WiFi upload default page is cleared first, and only the Doc2Print branch sets it
		/// again. The branches are tested in order, and an argument matching none of them does
		/// nothing.
		/// </summary>
		protected override void SelectOption(object argument) {
            DiLandApp.Core.WiFiPhotoUploadWebSite.DefaultPage = null;
            
            if(DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio) {
				this.ViewNavigator.ViewState.ResetGalvorioState();
			}

			if (argument is ProductPresentationLink || argument is Product) {
				ViewNavigator.ViewState.CanEnterDisabilityMode = false;
				// A plain Product or the product behind a link leads to the same selection path.
				var product = argument as Product ?? ((ProductPresentationLink)argument).Product;
				SelectProduct(product);
			}
			else if (argument is OrderViewTask) {
				ViewNavigator.StartTask((OrderViewTask)argument, false, true);
			}
			else if (argument is Doc2PrintProduct) {
                DiLandApp.Core.WiFiPhotoUploadWebSite.DefaultPage = "DefaultDoc.htm";
				ViewNavigator.ViewState.Doc2PrintProduct = (Doc2PrintProduct)argument;
				ViewNavigator.StartTask(new Doc2PrintViewTask(), false, true);
			}
			else if(argument is Product3d) {
				ViewNavigator.ViewState.Product3d = (Product3d)argument;
				ViewNavigator.StartTask(new Product3dViewTask(), false, true);
			}
			else if (argument as String == SearchProducts) {
                View.FindAncestor<OrderView>().DisplayWait();
                // The search lists products from the default price list in settings, not the
                // order's price list. Each still passes IsProductVisible, which checks visibility
                // rules against the order's price list.
                var productsToShow=GetVisibleProducts();
                var searchProductsControl = new SearchProductsControl(ViewNavigator.ViewState.UnitOfWork, productsToShow, ViewNavigator.ViewState.Order.PhotoSource);
                ViewUtils.OpenDialog(View, "S_Buttons_SearchProducts", searchProductsControl,
                                         () =>
                                         {
                                             var p = searchProductsControl.SelectedProduct;
                                             // Closing the dialog without a selection does
                                             // nothing.
                                             if (p == null) { return; }
                                             SelectProduct(p);
                                         });
            }
        }

        /// <summary>
        /// Keeps the order of the given products. Products with no link in the default category are
        /// skipped, and each option's button text is built lazily and then priced through
        /// GetUpdatedButtonContentContext.
        /// </summary>
        private void AddOptionsFromProductList(List<Product> products, Action<Option> add) {
			foreach(var product in products) {
                var categoryToShow  = DiLandApp.Core.Settings.KioskMode == KioskMode.Museum ? Settings.GetSettings(this.ViewNavigator.ViewState.UnitOfWork).MuseumModeDefaultPresentationCategory : Settings.GetSettings(this.ViewNavigator.ViewState.UnitOfWork).DefaultProductPresentationCategory;
                var productLinks=categoryToShow.GetAllChildrenByType<ProductPresentationLink>(false);
                var productLink=productLinks.FirstOrDefault(x=>x.Product.Oid==product.Oid);
                if(productLink!=null) {
                    add(new Option(loadImages => productLink.GetButtonContentContext(ViewNavigator.ViewState.Language, loadImages, null), context => GetUpdatedButtonContentContext(productLink,context), productLink));
                }
            }
        }

        /// <summary>
        /// In Event kiosk mode, EventModeProduct is a semicolon-separated list of product Oids, for
        /// example "12;15". Empty entries are skipped and the others must parse as integers. Oids
        /// with no product are dropped, and the result is sorted by size name. Any other mode
        /// yields an empty list.
        /// </summary>
        private List<Product> GetProductsByContext() {
            OrderViewState state = this.ViewNavigator.ViewState;
            if(DiLandApp.Core.Settings.KioskMode==KioskMode.Event) {
                var eventModeProduct=DiLandApp.Core.Settings.EventModeProduct;
                if(eventModeProduct.HasContent()) {
                    var productOIDs = eventModeProduct.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x));
                    // Each Oid is looked up in the current unit of work before the sort.
                    return productOIDs.Select(x => state.UnitOfWork.GetObjectByKey<Product>(x)).Where(x=>x!=null).OrderBy(x => x.NameInCentimetersOrInches).ToList();
                }
            }

            return new List<Product>();
        }

		/// <summary>
		/// Results are sorted by translated name and then filtered with the same rules used for the
		/// category options.
		/// </summary>
		List<Product> GetVisibleProducts() {
			OrderViewState state = this.ViewNavigator.ViewState;

			PhotoSource photoSource = this.ViewNavigator.ViewState.Order.PhotoSource;
			
			var unitOfWork = this.ViewNavigator.ViewState.UnitOfWork;
			var settings = Settings.GetSettings(unitOfWork);
			PriceList priceList = settings.DefaultPriceList;

			var products = unitOfWork.GetProducts(priceList, photoSource).OrderBy(x => x.TranslatedName).ToList();

			return products.Where(x => IsProductVisible(x, state)).ToList();
		}

		bool IsProductValid(Product p) {
			return true;
		}

		/// <summary>
		/// Re-checks channel availability before selecting. An unavailable channel is verified once
		/// more, and the selection is refused only if it is still unavailable. Brameren Lab always
		/// verifies again.
		/// </summary>
		void SelectProduct(Product product) {

            // Availability is checked only when the core requires verification, and before any
            // view state is changed, so a refused product leaves the state as it was.
            if(DiLandApp.Core.HasToVerifyOutputProfileAvailability()) {
                if(!OutputProfileMonitor.IsOutputProfileChannelAvailable(product.DefaultOutputProfileChannel.Oid)) {
                    OutputProfileMonitor.VerifyOutputProfileChannels();
                    if(!OutputProfileMonitor.IsOutputProfileChannelAvailable(product.DefaultOutputProfileChannel.Oid)) {
                        this.View.ShowMessage("S_Views_ProductIsNotAvailable", MessageBoxButton.OK);
                        return;
                    }
                }

                if (DiLandApp.Core.SystemSettings.IsBramerenLab) {
                    OutputProfileMonitor.VerifyOutputProfileChannels();
                    if (!OutputProfileMonitor.IsOutputProfileChannelAvailable(product.DefaultOutputProfileChannel.Oid)) {
                        this.View.ShowMessage("S_Views_BramerenLabProductIsNotAvailable", MessageBoxButton.OK);
                        return;
                    }
                }
            }

            // Reloads the product so the selection works with current stored values rather than
            // ones cached when the options were built.
            product.Reload();

            // Every selection is appended, so selecting the same product again adds it again.
            ViewNavigator.ViewState.SequenceOfProductSelection.Add(product);

			// Clears theme, photo token and image selection flags left from any earlier product
			// before a task starts.
			this.ViewNavigator.ViewState.IsProductSelected = true;
			this.ViewNavigator.ViewState.Product = product;
			this.ViewNavigator.ViewState.ProductTheme = null;
			this.ViewNavigator.ViewState.CurrentPhotoToken = Guid.Empty;
			this.ViewNavigator.ViewState.SelectNoImage = false;
			this.ViewNavigator.ViewState.SelectTextureOnly = false;
			
            if (product.IsComposition) {
				// An earlier composition with photos causes a reset. The second argument is true
				// when no photos are loaded yet, and each composition gets a new order line Guid.
				bool reset = this.ViewNavigator.ViewState.PhotosForComposition.Count > 0;
				this.ViewNavigator.ViewState.CurrentOrderLineGuid = Guid.NewGuid();
				this.ViewNavigator.StartTask(new NewOrderWithCompositionProductViewTask(reset, !this.ViewNavigator.ViewState.HasPhotosLoaded), false, true);
			}
			else {
				this.ViewNavigator.ViewState.CurrentOrderLineGuid = Guid.Empty;
				// Continue mode stays in the running task and moves to the next view. Other modes
				// start a new print product task.
				if (this.mode == SelectProductMode.Continue) {
					this.ViewNavigator.ActivateNextView();
				}
				else {
					this.ViewNavigator.StartTask(new NewOrderWithPrintProductViewTask(), false, true);
				}
			}
		}

        /// <summary>
        /// Fotomagiche only. A transparent category background keeps the previous stored
        /// background, and the header and background are passed on to the Lanrenex view.
        /// </summary>
        private void TryToSetUpCurrentProduct(PresentationCategory c) {
            if (!DiLandApp.Core.SystemSettings.IsFotomagiche) {
                return;
            }

            var background = c.GetBackground();
            // This compares against the shared Brushes.Transparent instance by reference, so only
            // that instance keeps the earlier stored background.
            if (background != Brushes.Transparent) {
                this.ViewNavigator.ViewState.CurrentProductCategoryBackground = c.GetBackground();
            }

			this.ViewNavigator.ViewState.CurrentProductCategoryName = c.Header;

            var orderView = View.FindAncestor<LanrenexOrderView>();
            if (orderView != null) {
                // The background is passed on even when it is transparent, unlike the stored view
                // state value.
                orderView.SetCurrentProduct(c.Header, background);
            }
        }
	}
}
