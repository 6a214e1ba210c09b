/*
 * Builds the click handlers behind the property editor's buttons, each factory returning a
 * PropertyButton whose lambda opens a file, folder, image, frame, text or choice dialog and writes
 * the outcome into the button's Value. File pickers usually go through SelectFileIntoDirectory,
 * which copies the chosen file into a repository directory and stores only its file name.
 * Cancelling a file or folder dialog goes to a Yes/No prompt to clear a non-null value. Several
 * handlers read the shared currentObject field at click time, so it must hold the object being
 * edited before a button is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.Base.Imaging;
using ValnoRa.Base;
using System.IO;
using ValnoRa.DiLand.OrderCreation.Controls;
using System.Reflection;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library;
using System.Data.Common;
using System.Data.Odbc;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    /// <summary>
    /// Interaction logic for EditObjectPropertiesProcessView.xaml
    /// </summary>
    public partial class EditObjectPropertiesProcessView : UserControl, IConfirmable
    {
        private PropertyButton CreatePropertyButtonInputIDPhotoCardGraphic(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) => SelectFileIntoDirectory(result, "IDPhotoCardGraphic", "*.psd;*.png|*.psd;*.png", DiLandRepository.Current.IDPhotoCardGraphicsDirectory));
        }

        private PropertyButton CreatePropertyButtonInputRegisteredIDPhotoCardGraphic(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) =>
            {
                // Unlike the generic graphic picker, this accepts only .psd files and also makes
                // sure a database record exists for the chosen graphic.
                FileInfoEx source = DialogUtils.SelectFileToOpen("IDPhotoCardGraphic", "*.psd|*.psd");
                if (source != null)
                {
                    // If the returned file already exists it is reused and the copy is skipped;
                    // otherwise the source is copied to that path, with overwrite allowed by the
                    // true flag.
                    FileInfoEx target = DiLandRepository.Current.IDPhotoCardGraphicsDirectory.GetExistingOrUniqueChildFile(source);
                    if (!target.Exists)
                    {
                        source.CopyTo(target.FullName, true);
                    }
                    // A fresh UnitOfWork is used, so the record is committed on its own, apart
                    // from any session of the edited object. It is created and committed only when
                    // the lookup by file name returns null; otherwise nothing is written.
                    using (UnitOfWork uow = new UnitOfWork())
                    {
                        IDPhotoCardGraphic graphic = IDPhotoCardGraphic.GetByGraphic(uow, target.Name);
                        if (graphic == null)
                        {
                            graphic = new IDPhotoCardGraphic(uow) { Graphic = target.FullName };
                            uow.CommitChanges();
                        }
                    }
                    // The property gets the bare file name, set only after the record step has
                    // finished.
                    result.Value = target.Name;
                }
                else
                {
                    AskToRemoveValue(result, "S_Config_RemoveImageConfirmation");
                }
            });
        }

        private PropertyButton CreatePropertyButtonInputFrameImage(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) => SelectFileIntoDirectory(result, "FrameImage", "Immagine (*.png)|*.png", DiLandRepository.Current.FramesDirectory));
        }

        private PropertyButton CreatePropertyButtonInputFrameSampleImage(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) => SelectFileIntoDirectory(result, "FrameSampleImage", "Immagine (*.jpg)|*.jpg", DiLandRepository.Current.ImagesDirectory));
        }

        private PropertyButton CreatePropertyButtonInputGadgetProductPageImage(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) =>
            {
                // The cast runs before the dialog opens and throws if the edited object is not a
                // GadgetProductPage.
                GadgetProductPage page = (GadgetProductPage)currentObject;
                FileInfoEx source = DialogUtils.SelectFileToOpen("GadgetProductPageImage", "Immagini|*.png");
                if (source != null)
                {
                    FileInfoEx target = DiLandRepository.Current.ImagesDirectory.GetExistingOrUniqueChildFile(source);
                    if (!target.Exists)
                    {
                        source.CopyTo(target.FullName, true);
                    }
                    // Only the file name is stored, but the position is computed from the copied
                    // file's full path.
                    result.Value = target.Name;
                    ValnoRa.Base.Imaging.Int32Rect position = ImagingUtils.GetImagePositionInsideFrame(target.FullName, 255);
                    // ToList takes a snapshot so that deleting entries cannot disturb enumeration
                    // of the live collection.
                    foreach (GadgetProductPageOrderPagePosition oldPosition in page.OrderPagePositions.ToList())
                    {
                        oldPosition.Delete();
                    }
                    // All previous positions are replaced by exactly one, created in the page's
                    // own Session so it joins the same unit of work; nothing is committed here.
                    page.OrderPagePositions.Add(new GadgetProductPageOrderPagePosition(page.Session) { X = position.X, Y = position.Y, Width = position.Width, Height = position.Height });
                }
                else
                {
                    AskToRemoveValue(result, "S_Config_RemoveImageConfirmation");
                }
            });
        }

        private PropertyButton CreatePropertyButtonInputPartialMatteImage(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) =>
            {
                ISessionProvider sessionProvider = (ISessionProvider)currentObject;
                // Accept-all default, kept when no output channel can be found for the edited
                // object.
                Func<string, bool> filter = x => true;
                OutputProfileChannel channel = sessionProvider as OutputProfileChannel;
                // The channel comes from the object itself, or, for a Product, from its
                // DefaultOutputProfileChannel; other object types keep the accept-all filter.
                if (channel == null)
                {
                    Product product = sessionProvider as Product;
                    if (product != null)
                    {
                        channel = product.DefaultOutputProfileChannel;
                    }
                }
                if (channel != null)
                {
                    // A null path is accepted. Other candidates must match the channel's
                    // MaxWidth:MaxHeight ratio within the 0.03 tolerance. Then orientation
                    // applies: a property name containing "Horizontal" needs width >= height, one
                    // containing "Vertical" needs height >= width, and any other name accepts
                    // both. "Horizontal" is checked first, so a name containing both words is
                    // treated as horizontal.
                    filter = path =>
                    {
                        if (path == null)
                        {
                            return true;
                        }
                        // Each candidate image is opened to read its pixel size, so the filter
                        // does file I/O per entry.
                        Size imageSize = ImagingUtils.GetImageSizeInPixel(path);
                        if (SizeUtils.HasSameRatio(new Size(channel.MaxWidth, channel.MaxHeight), new Size(imageSize.Width, imageSize.Height), 0.03))
                        {
                            if (name.Contains("Horizontal"))
                            {
                                return imageSize.Width >= imageSize.Height;
                            }
                            return !name.Contains("Vertical") || imageSize.Height >= imageSize.Width;
                        }
                        return false;
                    };
                }
                // Browses the partial matte folder for .jpg files, preselecting the current value.
                SelectConfigImageProcessView content = new SelectConfigImageProcessView(DiLandApp.Core.FileSystemEntries.PartialMatteImagesDirectory.FullName, "PartialMatteImage", ".jpg", result.Value as string, filter);
                ViewUtils.OpenDialog(this, "", content, () =>
                {
                    // A null selection clears the value at once, with no confirmation, unlike the
                    // file-dialog handlers.
                    if (content.SelectedFullName != null)
                    {
                        FileInfoEx source = new FileInfoEx(content.SelectedFullName);
                        // The chosen image is copied into ImagesDirectory and referenced by name,
                        // the same way SelectFileIntoDirectory does it.
                        FileInfoEx target = DiLandRepository.Current.ImagesDirectory.GetExistingOrUniqueChildFile(source);
                        if (!target.Exists)
                        {
                            source.CopyTo(target.FullName, true);
                        }
                        result.Value = target.Name;
                    }
                    else
                    {
                        result.Value = null;
                    }
                });
            });
        }

        private PropertyButton CreatePropertyButtonInputFrame(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) =>
            {
                ISessionProvider sessionProvider = (ISessionProvider)currentObject;
                // Stays null when no channel is found and is passed to the frame dialog as null.
                Func<StandardProductFrame, bool> filter = null;
                OutputProfileChannel channel = null;
                if (sessionProvider is OutputProfileChannel)
                {
                    channel = sessionProvider as OutputProfileChannel;
                }
                else if (sessionProvider is Product)
                {
                    channel = ((Product)sessionProvider).DefaultOutputProfileChannel;
                }
                if (channel != null)
                {
                    // The ratio test uses FrameWidth/FrameHeight, while the orientation test uses
                    // ImageWidth/ImageHeight, with the same Horizontal/Vertical rules as the
                    // partial matte filter.
                    filter = frame => SizeUtils.HasSameRatio(new Size(channel.MaxWidth, channel.MaxHeight), new Size((double)frame.FrameWidth, (double)frame.FrameHeight), 0.03)
                        && (name.Contains("Horizontal") ? frame.ImageWidth >= frame.ImageHeight : !name.Contains("Vertical") || frame.ImageHeight >= frame.ImageWidth);
                }
                // The session is cast with as, so a session that is not a UnitOfWork reaches the
                // dialog as null.
                SelectConfigFrameProcessView content = new SelectConfigFrameProcessView(sessionProvider.Session as UnitOfWork, MyFrameConverter.ConvertToStandardProductFrame(result.Value), null, filter);
                ViewUtils.OpenDialog(this, "", content, () =>
                {
                    // The selection is written by reflection to the property called name,
                    // bypassing result.Value. It is assigned even when null, and GetProperty
                    // returns null for a missing public property, which makes SetValue throw.
                    currentObject.GetType().GetProperty(name).SetValue(currentObject, content.SelectedItem, null);
                });
            });
        }

        private PropertyButton CreatePropertyButtonInputImage(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            // These three handlers share the title and ImagesDirectory and differ only in the file
            // filter.
            return new PropertyButton((sender, e) => SelectFileIntoDirectory(result, "OrderableObjectImage", "Immagini|*.jpg;*.jpeg;*.png", DiLandRepository.Current.ImagesDirectory));
        }

        private PropertyButton CreatePropertyButtonInputMht(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) => SelectFileIntoDirectory(result, "OrderableObjectImage", "File MHT|*.mht", DiLandRepository.Current.ImagesDirectory));
        }

        private PropertyButton CreatePropertyButtonInputXaml(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) => SelectFileIntoDirectory(result, "OrderableObjectImage", "File XAML|*.xaml", DiLandRepository.Current.ImagesDirectory));
        }

        private PropertyButton CreatePropertyButtonInputTimeSpan(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) =>
            {
                // Convert.ToString turns a null value into an empty string, so the box opens
                // blank.
                InputControl content = new InputControl(Convert.ToString(result.Value), false);
                ViewUtils.OpenDialog(this, header, field.HelpMessage, content, () =>
                {
                    // Invalid text shows a message and leaves the previous value untouched.
                    if (IsShutdownTimeValid(content.TypedText))
                    {
                        result.Value = content.TypedText;
                    }
                    else
                    {
                        ViewUtils.DisplayMessage(this, "S_Config_FormatIsInvalid");
                    }
                });
            });
        }

        private PropertyButton CreatePropertyButtonInputInteger(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) =>
            {
                InputControl content = new InputControl(Convert.ToString(result.Value), false);
                ViewUtils.OpenDialog(this, header, field.HelpMessage, content, () =>
                {
                    int number;
                    // Parsing uses the current culture; text outside the Int32 range, such as
                    // 3000000000, fails and keeps the old value. The parsed number is stored as a
                    // boxed int, not as text.
                    if (int.TryParse(content.TypedText, out number))
                    {
                        result.Value = number;
                    }
                    else
                    {
                        ViewUtils.DisplayMessage(this, "S_Config_FormatIsInvalid");
                    }
                });
            });
        }

        private PropertyButton CreatePropertyButtonInputTextOrOpenFolder(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) =>
            {
                // Keyboard state is read at click time: with either Ctrl key held the value can be
                // typed freely, otherwise a folder browser opens.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    InputControl content = new InputControl(Convert.ToString(result.Value), false);
                    ViewUtils.OpenDialog(this, header, field.HelpMessage, content, () => result.Value = content.TypedText);
                }
                else
                {
                    // The current value seeds the browser's starting folder; a null value becomes
                    // an empty string first.
                    DirectoryInfoEx oldPath = new DirectoryInfoEx(Convert.ToString(result.Value), false);
                    DirectoryInfoEx newPath = DialogUtils.SelectDirectory("Directory", oldPath.FullName);
                    if (newPath != null)
                    {
                        result.Value = newPath.FullName;
                    }
                    else
                    {
                        // Same clear-on-cancel flow as AskToRemoveValue, but with the generic
                        // value-removal message.
                        if (result.Value != null) ViewUtils.ShowMessage(this, "S_Config_RemoveValueConfirmation", System.Windows.MessageBoxButton.YesNo, (r) =>
                        {
                            if ((System.Windows.MessageBoxResult)r == System.Windows.MessageBoxResult.Yes)
                            {
                                result.Value = null;
                            }
                        });
                    }
                }
            });
        }

        private PropertyButton CreatePropertyButtonInputFileProgram(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            return new PropertyButton((sender, e) =>
            {
                // The program's full path is stored as it is; unlike the image pickers, nothing is
                // copied.
                FileInfoEx newPath = DialogUtils.SelectFileToOpen("Program", "*.exe|" + "*.exe");
                if (newPath != null)
                {
                    result.Value = newPath.FullName;
                }
                else
                {
                    if (result.Value != null) ViewUtils.ShowMessage(this, "S_Config_RemoveValueConfirmation", System.Windows.MessageBoxButton.YesNo, (r) =>
                    {
                        if ((System.Windows.MessageBoxResult)r == System.Windows.MessageBoxResult.Yes)
                        {
                            result.Value = null;
                        }
                    });
                }
            });
        }

        private PropertyButton CreatePropertyButtonInputAlvovexCutterType(string header, DomainFieldAttribute field, PropertyButton result, string name)
        {
            // Only None and Default are offered. The cast to AlvovexCutterType throws if the current
            // value is null.
            return new PropertyButton((sender, e) => ChooseEnumValues(field, result, (AlvovexCutterType)result.Value, new Enum[] { AlvovexCutterType.IDP, AlvovexCutterType.RTAI }));
        }

        private PropertyButton CreatePropertyButtonChooseValue(string header, DomainFieldAttribute field, PropertyButton result, string name, List<NameValue<string, string>> values, bool option)
        {
            // The options list is copied to an array on each click. The cast passes null through
            // but throws if Value holds a non-string.
            return new PropertyButton((sender, e) => ChooseKeyValueValues<string>(field, result, (string)result.Value, option, values.ToArray()));
        }

        /// <summary>
        /// Shared picker flow: on a selection the file is copied into directory unless the target
        /// already exists, and the property gets the file name. On cancel the user is offered
        /// removal of the current value.
        /// </summary>
        private void SelectFileIntoDirectory(PropertyButton result, string title, string filter, DirectoryInfoEx directory)
        {
            FileInfoEx source = DialogUtils.SelectFileToOpen(title, filter);
            if (source != null)
            {
                FileInfoEx target = directory.GetExistingOrUniqueChildFile(source);
                if (!target.Exists)
                {
                    source.CopyTo(target.FullName, true);
                }
                result.Value = target.Name;
            }
            else
            {
                AskToRemoveValue(result, "S_Config_RemoveImageConfirmation");
            }
        }

        /// <summary>
        /// No prompt appears when the value is already null; the value is cleared only when the
        /// answer is Yes.
        /// </summary>
        private void AskToRemoveValue(PropertyButton result, string message)
        {
            if (result.Value != null) ViewUtils.ShowMessage(this, message, System.Windows.MessageBoxButton.YesNo, (r) =>
            {
                if ((System.Windows.MessageBoxResult)r == System.Windows.MessageBoxResult.Yes)
                {
                    result.Value = null;
                }
            });
        }

        private static bool NotEmpty(string x) { return StringUtils.IsNullOrEmpty(x) == false; }
        private static IEnumerable<PaperType> GetPaperTypes(OutputProfile x) => x.Channels.SelectMany(y => y.GetPaperTypes());
        private static IEnumerable<PaperType> SupportedPaperTypes(OutputProfile x) => x.Channels.SelectMany(y => y.GetPaperTypes());
        private static IEnumerable<PaperType> AllSupportedPaperTypes(OutputProfile x) => x.Channels.SelectMany(y => y.GetPaperTypes());
        private static IEnumerable<PaperType> GetAllSupportedPaperTypes(OutputProfile x) => x.Channels.SelectMany(y => y.GetAllSupportedPaperTypes());
        private static bool NotEmptySizes(string x) { return StringUtils.IsNullOrEmpty(x) == false; }
    }
}
