/*
 * Supplies the edit handlers for single fields of the property-editing view. Each handler reads
 * the current value from result.Value, shows a dialog, chooser or file picker seeded with it, and
 * writes the new value back to result.Value, usually inside the callback passed to
 * ViewUtils.OpenDialog. All handlers share the enclosing FieldEditor's state: view, field, result,
 * name and header. Several handlers open a nested EditObjectPropertiesProcessView over a helper
 * object, such as a receipt printer, a translation or a password pair, and copy from that object
 * on confirm. The file-based handlers copy the chosen file into a repository directory and store
 * only its file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Services.Burning;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.HPDesignJet;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Controls;
using static SDK_HP.HpApi;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public partial class EditObjectPropertiesProcessView : UserControl, IConfirmable
    {
        /// <summary>
        /// The state of EditEmail's dialog: the text typed is stored as the value on confirm.
        /// </summary>
        private sealed class TypedTextConfirmation
        {
            /// <summary>
            /// Handler whose result receives the typed text; it must be set before ConfirmTypedText
            /// runs.
            /// </summary>
            public FieldEditor fieldEditor;
            /// <summary>
            /// Input control shown in the dialog; its TypedText is read only when the dialog is
            /// confirmed.
            /// </summary>
            public InputControl content;

            /// <summary>
            /// Stores the raw typed string without parsing or checking it, so empty text is stored
            /// as an empty string.
            /// </summary>
            public void ConfirmTypedText()
            {
                fieldEditor.result.Value = content.TypedText;
            }
        }

        private sealed partial class FieldEditor
        {
            /// <summary>
            /// The stored value is a string form of the receipt printer: it is parsed into a
            /// FullReceiptPrinter, edited field by field in a nested view, then turned back into a
            /// string with ToString. The field list string is passed unchanged to the nested view,
            /// which interprets its separators.
            /// </summary>
            public void EditFullReceiptPrinter(object sender, RoutedEventArgs e)
            {
                FullReceiptPrinter receipPrinter = new FullReceiptPrinter(result.Value as string);
                FrameworkElement content = new EditObjectPropertiesProcessView(view, receipPrinter, "ReceiptPrinter,ReceiptSerialPortName+ReceiptSerialPortBaudRate,ReceiptWindowsPrinterType*+ReceiptMarginInMm+ReceiptMaxWidthInMm+ReceiptRtfMargin,ReceiptNetworkPrinterHost+ReceiptNetworkPrinterPort,ReceiptServerName");
                ViewUtils.OpenDialog(view, "S_Config_Settings_SetUpReceipt", content, () =>
                {
                    // The value is written back before Settings.Save, and this is the only handler
                    // here that saves settings itself.
                    result.Value = receipPrinter.ToString();
                    DiLandApp.Core.Settings.Save();
                });
            }
            public void EditLanguages(object sender, RoutedEventArgs e)
            {
                // The value must be a string[] or null; any other type makes the cast throw.
                view.ChooseLanguages(field, result, (string[])result.Value);
            }
            public void EditProductPriceMode(object sender, RoutedEventArgs e)
            {
                // Unboxing the value throws if it is null or of another type; the chooser offers
                // only the two listed modes.
                view.ChooseEnumValues(field, result, (ProductPriceMode)result.Value, ProductPriceMode.Replace, ProductPriceMode.Add);
            }
            public void EditRetroPrintProductCuttingLinesMode(object sender, RoutedEventArgs e)
            {
                // Only the three listed cutting-line modes are offered, in this order.
                view.ChooseEnumValues(field, result, (RetroPrintProductCuttingLinesMode)result.Value, RetroPrintProductCuttingLinesMode.Complete, RetroPrintProductCuttingLinesMode.DividersOnly, RetroPrintProductCuttingLinesMode.None);
            }
            public void EditEventContactSheetProductFolderSelection(object sender, RoutedEventArgs e)
            {
                // Offers Automatic or Manual for the folder selection; the same unboxing rule
                // applies.
                view.ChooseEnumValues(field, result, (EventContactSheetProductFolderSelection)result.Value, EventContactSheetProductFolderSelection.Automatic, EventContactSheetProductFolderSelection.Manual);
            }
            public void EditLocalizableString(object sender, RoutedEventArgs e)
            {
                // Chooses between a plain text box and a translation editor. The translation
                // editor is used when multi-language configuration is on, or when the object
                // already holds translations for this property, so existing translations stay
                // editable. For example, if the setting is off but GetTranslation returns a
                // translation with HasTranslations true, the translation editor opens.
                bool translatableEditingRequested = DiLandApp.Core.Settings.SupportsMultiLanguageConfiguration;
                if (!translatableEditingRequested)
                {
                    DomainObject cObject = (DomainObject)view.currentObject;
                    Translation translation = cObject.GetTranslation(name);
                    if (translation != null && translation.HasTranslations)
                    {
                        translatableEditingRequested = true;
                    }
                }

                if (!translatableEditingRequested)
                {
                    // Single-language path: the text is stored exactly as typed.
                    InputControl editor = new InputControl(Convert.ToString(result.Value));
                    ViewUtils.OpenDialog(view, header, field.HelpMessage, editor, () =>
                    {
                        result.Value = editor.TypedText;
                    });
                }
                else
                {
                    DomainObject cObject = (DomainObject)view.currentObject;
                    // The translation is created if missing, and its DefaultValue is seeded from
                    // the current value so the nested editor shows it. On confirm, only
                    // DefaultValue is copied back to result.Value.
                    Translation translation = cObject.GetOrCreateTranslation(name);
                    translation.DefaultValue = (string)result.Value;
                    FrameworkElement translator = new EditObjectPropertiesProcessView(view, translation, translation.GetFields());

                    ViewUtils.OpenDialog(view, header, field.HelpMessage, translator, () =>
                    {
                        result.Value = translation.DefaultValue;
                    });
                }
            }
            public void EditString(object sender, RoutedEventArgs e)
            {
                // Convert.ToString turns a null value into an empty string, so the box starts
                // empty.
                InputControl editor = new InputControl(Convert.ToString(result.Value));
                ViewUtils.OpenDialog(view, header, field.HelpMessage, editor, () =>
                {
                    result.Value = editor.TypedText;
                });
            }
            public void EditLongString(object sender, RoutedEventArgs e)
            {
                InputControl editor = new InputControl(Convert.ToString(result.Value));
                // Multi-line variant: Enter inserts line breaks, the text wraps, and the box
                // height is capped at 140 device-independent units.
                editor.ValueTextBox.AcceptsReturn = true;
                editor.ValueTextBox.TextWrapping = TextWrapping.Wrap;
                editor.ValueTextBox.FontSize = 26;
                editor.ValueTextBox.MaxHeight = 140;
                ViewUtils.OpenDialog(view, header, field.HelpMessage, editor, () =>
                {
                    result.Value = editor.TypedText;
                });
            }
            public void EditBurner(object sender, RoutedEventArgs e)
            {
                // Burner names come from the registered burning service. The current value goes to
                // the chooser with the list, and the selection is stored as a string.
                IBurningService burningService = ServiceManager.GetService<IBurningService>();
                var burnerNames = burningService.GetBurnerNames();

                ChooserProcessView chooser = new ChooserProcessView(burnerNames, null, result.Value, false, null);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, chooser, () =>
                {
                    result.Value = chooser.SelectedItem.ToString();
                });
            }
            public void EditPassword(object sender, RoutedEventArgs e)
            {
                // Same flow as EditString except for the second InputControl constructor argument.
                InputControl editor = new InputControl(Convert.ToString(result.Value), true);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, editor, () =>
                {
                    result.Value = editor.TypedText;
                });
            }
            public void EditPasswordWithConfirmation(object sender, RoutedEventArgs e)
            {
                // ConfirmedPassword starts equal to Password so an unchanged value opens as a
                // matching pair. The field names are built with nameof so they follow property
                // renames. Only Password is copied back on confirm, and this dialog is opened
                // without a help message.
                PasswordWithConfirmation passwordContainer = new PasswordWithConfirmation();
                passwordContainer.Password = Convert.ToString(result.Value);
                passwordContainer.ConfirmedPassword = passwordContainer.Password;
                string passwordFields = $"{nameof(passwordContainer.Password)},{nameof(passwordContainer.ConfirmedPassword)}";
                FrameworkElement passwordEditer = new EditObjectPropertiesProcessView(view, passwordContainer, passwordFields);

                ViewUtils.OpenDialog(view, header, passwordEditer, () =>
                {
                    result.Value = passwordContainer.Password;
                });
            }
            public void EditPrintTicket(object sender, RoutedEventArgs e)
            {
                // Requires the current object to be an OutputProfileChannel whose OutputProfile
                // implements IWindowsPrinterOutputProfile; either cast throws otherwise.
                OutputProfileChannel outputProfileChannel = (OutputProfileChannel)view.currentObject;
                var windowsPrinterOutputProfile = (IWindowsPrinterOutputProfile)outputProfileChannel.OutputProfile;
                string printerName = windowsPrinterOutputProfile.PrinterName;

                // Null is passed explicitly when there is no value, because Convert.ToString(null)
                // would give an empty string instead.
                string printTicketMemento = result.Value != null ? Convert.ToString(result.Value) : null;

                System.Windows.Controls.PrintDialog dlg = PrintingUtils.CreatePrintDialog(printerName, printTicketMemento);
                // Uses the standard modal WPF print dialog instead of OpenDialog. The ticket is
                // stored only when ShowDialog returns true; false or null leave the value
                // unchanged.
                bool? dialogResult = dlg.ShowDialog();
                if (dialogResult == true)
                {
                    result.Value = PrintingUtils.ConvertPrintTicketToString(dlg.PrintTicket);
                }
            }
            public void EditMoney(object sender, RoutedEventArgs e)
            {
                InputControl editor = new InputControl(Convert.ToString(result.Value));
                ViewUtils.OpenDialog(view, header, field.HelpMessage, editor, () =>
                {
                    decimal typedValue;
                    // Parsed with the current culture. Math.Truncate drops digits past the second
                    // decimal toward zero: 12.349 becomes 1234.9, then 1234, then 12.34, and
                    // -1.239 becomes -1.23. Invalid text shows a message and keeps the old value.
                    if (decimal.TryParse(editor.TypedText, out typedValue))
                    {
                        result.Value = (Math.Truncate(typedValue * 100) / 100);
                    }
                    else
                    {
                        ViewUtils.DisplayMessage(view, "S_Config_FormatIsInvalid");
                    }
                });
            }
            public void EditHPDesignJetPrinterName(object sender, RoutedEventArgs e)
            {
                // Only printer names are offered, and the selection is stored as a string.
                ICollection<PrinterInfo> knownPrinters = HPDesignJetUtils.Printers.Value;
                ChooserProcessView chooserProcessView = new ChooserProcessView(knownPrinters.Select(printer => printer.Name), null, result.Value, false, null);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, chooserProcessView, new Action(() =>
                {
                    result.Value = chooserProcessView.SelectedItem.ToString();
                }));
            }
            public void EditHPDesignJetPrintMode(object sender, RoutedEventArgs e)
            {
                ICollection<PrinterInfo> knownPrinters = HPDesignJetUtils.Printers.Value;
                // The print-mode list depends on the printer already set on this output profile.
                HPDesignJetOutputProfile outputProfile = view.currentObject as HPDesignJetOutputProfile;

                // Printer names are matched exactly and case-sensitively; if no known printer
                // matches, the handler returns without opening any dialog.
                PrinterInfo printerInfo = knownPrinters.FirstOrDefault(x => string.Equals(x.Name, outputProfile.PrinterName));
                if (printerInfo == null)
                {
                    return;
                }

                PrintMode printMode = null;
                string printModeId = Convert.ToString(result.Value);
                // Stored mode ids are matched ignoring case so that mode can be passed to the
                // grid; an empty id leaves printMode null.
                if (printModeId.HasContent())
                {
                    printMode = printerInfo.Modes.FirstOrDefault((PrintMode x) => string.Equals(x.Id, printModeId, StringComparison.OrdinalIgnoreCase));
                }

                GridChooserProcessView chooserProcessView = new GridChooserProcessView(printerInfo.Modes, "Type,MediaTypeId,Quality,ExtraPasses,GlossEnhancer,PrinterResolution", printMode);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, chooserProcessView, new Action(() =>
                {
                    // Besides storing the mode id, confirming sets both DpiX and DpiY on the
                    // profile to the mode's PrinterResolution. These are written straight to the
                    // object, not through result.
                    PrintMode selectedPrintMode = (PrintMode)chooserProcessView.SelectedItem;
                    result.Value = selectedPrintMode.Id;
                    outputProfile.DpiX = selectedPrintMode.PrinterResolution;
                    outputProfile.DpiY = selectedPrintMode.PrinterResolution;
                }));
            }
            public void EditHPDesignJetMediaSource(object sender, RoutedEventArgs e)
            {
                ICollection<PrinterInfo> knownPrinters = HPDesignJetUtils.Printers.Value;
                HPDesignJetOutputProfile outputProfile = view.currentObject as HPDesignJetOutputProfile;

                PrinterInfo printerInfo = knownPrinters.FirstOrDefault(x => string.Equals(x.Name, outputProfile.PrinterName));
                if (printerInfo == null)
                {
                    return;
                }

                // Offers the ids of the media sources reported for the matched printer; lookup
                // failure returns silently, as in EditHPDesignJetPrintMode.
                ChooserProcessView chooserProcessView = new ChooserProcessView(printerInfo.Sources.Select(mediaSource => mediaSource.Id), null, result.Value, false, null);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, chooserProcessView, new Action(() =>
                {
                    result.Value = chooserProcessView.SelectedItem.ToString();
                }));
            }
            public void EditColor(object sender, RoutedEventArgs e)
            {
                // White is the starting colour when no value is stored. A stored string is parsed
                // by ColorConverter, which throws on text it cannot read.
                Color initialColor = Colors.White;
                string value = Convert.ToString(result.Value);
                if (!string.IsNullOrEmpty(value))
                {
                    initialColor = (Color)new ColorConverter().ConvertFrom(value);
                }

                var content = new SelectKnownColorProcessView(initialColor, true);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, content, () =>
                {
                    // A chosen colour is stored in invariant #AARRGGBB form, so pure red becomes
                    // "#FFFF0000". No colour clears the value to null.
                    if (content.SelectedColor != null)
                    {
                        result.Value = new ColorConverter().ConvertToInvariantString(content.SelectedColor.Value);
                    }
                    else
                    {
                        result.Value = null;
                    }
                });
            }
            public void EditStripeTerminalReaderId(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Nothing happens, not even a message, unless the Stripe private key is
                    // non-empty; the one-element All check equals a single test.
                    var apiKey = DiLandApp.Core.Settings.StripePrivateKey;
                    if (new string[] { apiKey }.All(x => !x.IsNullOrEmpty()))
                    {
                        // The job fills list and is expected to signal done when finished.
                        ManualResetEvent done = new ManualResetEvent(false);
                        view.FindAncestor<IOrderView>().DisplayWait();

                        List<NameValue<string, string>> list = new List<NameValue<string, string>>();
                        GetStripeTerminalReadersJob stripeJob = new GetStripeTerminalReadersJob(done, list);
                        stripeJob.Execute();

                        // Blocks this handler's thread for up to 10 seconds. The timeout result is
                        // ignored, so the chooser opens with whatever the list holds by then,
                        // possibly nothing.
                        done.WaitOne(TimeSpan.FromSeconds(10));
                        view.FindAncestor<IOrderView>().HideWait();

                        view.ChooseKeyValueValues<string>(field, result, (string)result.Value, false, list.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    // Only ApplicationException is shown to the user, as a generic error text
                    // followed by its message. Every other exception is rethrown with its original
                    // stack trace.
                    if (ex is System.ApplicationException)
                    {
                        ViewUtils.ShowMessage(view, LocManager.GetString("S_Texts_GenericErrorInTheOperation") + Environment.NewLine + Environment.NewLine + ex.Message);
                    }
                    else
                    {
                        throw;
                    }
                }

            }
            public void EditDouble(object sender, RoutedEventArgs e)
            {
                InputControl editor = new InputControl(Convert.ToString(result.Value));
                ViewUtils.OpenDialog(view, header, field.HelpMessage, editor, () =>
                {
                    double typedValue;
                    if (double.TryParse(editor.TypedText, out typedValue))
                    {
                        // Same two-decimal truncation as EditMoney, but on a double: 3.14159
                        // becomes 314.159, then 314, then 3.14.
                        result.Value = (Math.Truncate(typedValue * 100) / 100);
                    }
                    else
                    {
                        ViewUtils.DisplayMessage(view, "S_Config_FormatIsInvalid");
                    }
                });
            }
            public void EditVatRate(object sender, RoutedEventArgs e)
            {
                InputControl editor = new InputControl(Convert.ToString(result.Value));
                ViewUtils.OpenDialog(view, header, field.HelpMessage, editor, () =>
                {
                    decimal typedValue;
                    // Decimal parse and truncation as in EditMoney, so 22.005 is stored as 22.
                    if (decimal.TryParse(editor.TypedText, out typedValue))
                    {
                        result.Value = (Math.Truncate(typedValue * 100) / 100);
                    }
                    else
                    {
                        ViewUtils.DisplayMessage(view, "S_Config_FormatIsInvalid");
                    }
                });
            }
            public void EditOutputProfileChannel(object sender, RoutedEventArgs e)
            {
                // The current object must provide a session. Only output profiles that allow
                // manual product creation are listed. The control receives the object and property
                // name and edits the property itself, so the confirm callback is empty and
                // result.Value is not touched here.
                ISessionProvider sessionProvider = (ISessionProvider)view.currentObject;
                List<OutputProfile> outputProfiles = DomainHelper.GetOutputProfiles(sessionProvider.Session).Where(x => x.CanManuallyCreateProducts).ToList();

                OutputProfileChannelControl content = new OutputProfileChannelControl(outputProfiles, view.currentObject, name, false);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, content, () =>
                {
                });
            }
            public void EditNullableOutputProfileChannel(object sender, RoutedEventArgs e)
            {
                ISessionProvider sessionProvider = (ISessionProvider)view.currentObject;
                // Differs from EditOutputProfileChannel by listing every output profile and
                // passing true as the last argument.
                List<OutputProfile> outputProfiles = DomainHelper.GetOutputProfiles(sessionProvider.Session).ToList();

                OutputProfileChannelControl content = new OutputProfileChannelControl(outputProfiles, view.currentObject, name, true);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, content, () =>
                {
                });
            }
            public void EditAutoOutputProfileChannel(object sender, RoutedEventArgs e)
            {
                DomainObject currentDb = (DomainObject)view.currentObject;
                // The list holds exactly one entry: the AutoOutputProfile from the settings of the
                // current object's session.
                List<OutputProfile> outputProfiles = new List<OutputProfile> { Settings.GetSettings(currentDb.Session).AutoOutputProfile };

                OutputProfileChannelControl content = new OutputProfileChannelControl(outputProfiles, view.currentObject, name, true);
                ViewUtils.OpenDialog(view, header, field.HelpMessage, content, () =>
                {
                });
            }
            public void EditBoolean(object sender, RoutedEventArgs e)
            {
                // Localization keys map to true and false. Unboxing the current value throws if it
                // is null.
                List<NameValue<string, bool>> boolValues = new List<NameValue<string, bool>>
                {
                    new NameValue<string, bool>("S_Texts_Yes", true),
                    new NameValue<string, bool>("S_Texts_No", false)
                };

                view.ChooseKeyValueValues<bool>(field, result, (bool)result.Value, false, boolValues.ToArray());
            }
            /// <summary>
            /// Behaves like EditString, with the confirm step held in a named class instead of a
            /// lambda; the email format is not checked here.
            /// </summary>
            public void EditEmail(object sender, RoutedEventArgs e)
            {
                // The confirm logic is in TypedTextConfirmation.ConfirmTypedText, which reaches this handler's state through fieldEditor.
                TypedTextConfirmation editorClosure = new TypedTextConfirmation();
                editorClosure.fieldEditor = this;
                editorClosure.content = new InputControl(Convert.ToString(result.Value));
                ViewUtils.OpenDialog(view, header, field.HelpMessage, editorClosure.content, new Action(editorClosure.ConfirmTypedText));
            }
            public void EditDateTime(object sender, RoutedEventArgs e)
            {
                InputControl editor = new InputControl(Convert.ToString(result.Value));
                ViewUtils.OpenDialog(view, header, field.HelpMessage, editor, () =>
                {
                    DateTime typedValue;
                    // Parsed with the current culture's date formats; invalid text shows a message
                    // and keeps the old value.
                    if (DateTime.TryParse(editor.TypedText, out typedValue))
                    {
                        result.Value = typedValue;
                    }
                    else
                    {
                        ViewUtils.DisplayMessage(view, "S_Config_FormatIsInvalid");
                    }
                });
            }
            public void EditRepositoryMedia(object sender, RoutedEventArgs e)
            {
                // The file is copied into the images directory only when the destination does not
                // exist yet, so an existing file there is reused. Only the file name is stored,
                // relative to that directory.
                FileInfoEx selectedFile = DialogUtils.SelectFileToOpen("OrderableObjectMedia", "File video|*.avi;*.mpeg;*.mov;*.wmv;*.mpg;*.wma;*.mp4;*.3gp;*.gif");

                if (selectedFile != null)
                {
                    FileInfoEx destinationFile = DiLandRepository.Current.ImagesDirectory.GetExistingOrUniqueChildFile(selectedFile);
                    if (!destinationFile.Exists)
                    {
                        selectedFile.CopyTo(destinationFile.FullName, true);
                    }

                    result.Value = destinationFile.Name;
                }
                else if (result.Value != null)
                {
                    ViewUtils.ShowMessage(view, "S_Config_RemoveVideoConfirmation", MessageBoxButton.YesNo, (r) =>
                    {
                        if ((System.Windows.MessageBoxResult)r == MessageBoxResult.Yes)
                        {
                            result.Value = null;
                        }
                    });
                }

            }
            public void EditColorProfile(object sender, RoutedEventArgs e)
            {
                // Same pick, copy and remove flow as EditRepositoryMedia, using the colour
                // profiles directory and accepting .icc or .icm files.
                FileInfoEx selectedFile = DialogUtils.SelectFileToOpen("ColorProfile", "Profilo colore (*.icc, *.icm)|*.icc;*.icm");

                if (selectedFile != null)
                {
                    FileInfoEx destinationFile = DiLandRepository.Current.ColorProfilesDirectory.GetExistingOrUniqueChildFile(selectedFile);
                    if (!destinationFile.Exists)
                    {
                        selectedFile.CopyTo(destinationFile.FullName, true);
                    }

                    result.Value = destinationFile.Name;
                }
                else if (result.Value != null)
                {
                    ViewUtils.ShowMessage(view, "S_Config_RemoveValueConfirmation", MessageBoxButton.YesNo, (r) =>
                    {
                        if ((System.Windows.MessageBoxResult)r == MessageBoxResult.Yes)
                        {
                            result.Value = null;
                        }
                    });
                }

            }
            public void EditBackgroundImage(object sender, RoutedEventArgs e)
            {
                // Same flow again, using the backgrounds directory and accepting only .jpg files.
                FileInfoEx selectedFile = DialogUtils.SelectFileToOpen("BackgroundImage", "Immagine (*.jpg)|*.jpg");

                if (selectedFile != null)
                {
                    FileInfoEx destinationFile = DiLandRepository.Current.BackgroundsDirectory.GetExistingOrUniqueChildFile(selectedFile);
                    if (!destinationFile.Exists)
                    {
                        selectedFile.CopyTo(destinationFile.FullName, true);
                    }

                    result.Value = destinationFile.Name;
                }
                else if (result.Value != null)
                {
                    ViewUtils.ShowMessage(view, "S_Config_RemoveImageConfirmation", MessageBoxButton.YesNo, (r) =>
                    {
                        if ((System.Windows.MessageBoxResult)r == MessageBoxResult.Yes)
                        {
                            result.Value = null;
                        }
                    });
                }
            }
        }
    }
}
