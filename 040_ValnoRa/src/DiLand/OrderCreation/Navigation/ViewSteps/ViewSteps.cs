/*
 * Builds the order wizard steps for choosing a gallery photo or a texture, copying the chosen
 * photo, caching preview files, and picking and describing a Galvorio order type. The steps pass
 * data through the shared OrderViewState. SelectPhotoFromGalleryViewStep stores a path that
 * CopySelectedPhotoFromGalleryViewStep later copies. AskForSelectTextureViewStep records an answer
 * that SelectTextureViewStep.Display reads. AskForGalvorioOrderTypeViewStep sets
 * GalvorioOrderType, which InsertGalvorioTextToAddViewStep.Display then checks. Each selecting
 * step writes its value before calling ActivateNextView, so the next step already sees it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Xpo;
using Newtonsoft.Json;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.OrderCreation.Properties;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.WindowsApp.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    public class SelectPhotoFromGalleryViewStep : SelectOptionViewStep
    {
        private readonly DirectoryInfoEx directory;

        public SelectPhotoFromGalleryViewStep(string directoryFullPath)
        {
            Title = "S_PhotoSources_Gallery";
            // The gallery folder is fixed when the step is constructed, so every later listing
            // reads this same directory.
            directory = new DirectoryInfoEx(directoryFullPath, true);
        }

        protected override void AddOptions(Action<Option> add)
        {
            AddFileOptionsFromDirectory(add, directory.FullName);
        }

        /// <summary>
        /// Builds the 700 x 700 preview for one gallery file. The crop is the inner rectangle of
        /// the image that has the product's default crop size for a 1000 x 1000 box. That region is
        /// then scaled uniformly into the destination size.
        /// </summary>
        protected override BitmapSource GetManipulatedImage(string path)
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            var imageSize = ImagingUtils.GetImageSizeInPixel(path);
            var desiredSize = viewState.Product.GetDefaultCropSize(new Size(1000, 1000));
            var imagePreparer = new ImagePreparer(path, null)
            {
                CropRect = SizeUtils.GetInnerRect(new Rect(0, 0, imageSize.Width, imageSize.Height), desiredSize, false),
                DestinationSize = new Size(700, 700),
                Stretch = ImagePreparerStretch.Uniform,
                CanOptimize = false
            };

            // BitmapSource is read from the prepared image before the using block disposes that
            // image.
            using (var image = imagePreparer.GetPreparedImage())
                return image.BitmapSource;
        }

        protected override void SelectOption(object argument)
        {
            var viewNavigator = ViewNavigator;
            var viewState = viewNavigator.ViewState;
            // The raw file path is stored here. CopySelectedPhotoFromGalleryViewStep reads it back
            // later.
            viewState.SelectedPhotoFromGallery = (string)argument;
            viewNavigator.ActivateNextView();
        }
    }

    public class SelectTextureViewStep : SelectOptionViewStep
    {
        public SelectTextureViewStep()
        {
            Title = "S_Views_SelectTexture_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            AddFileOptionsFromDirectory(add, DiLandRepository.Current.TexturesDirectory.FullName);
        }

        /// <summary>
        /// Display is false unless the system is Galvorio or Welsalio. If the user already answered
        /// in AskForSelectTextureViewStep, that answer decides. Otherwise, while HasToSelectTexture
        /// is still null, Display is true only when the textures directory holds at least one file.
        /// For example, answering No gives false even when texture files exist.
        /// </summary>
        protected override bool Display()
        {
            if (!DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio)
                return false;
            return ViewNavigator.ViewState.HasToSelectTexture ?? DiLandRepository.Current.TexturesDirectory.GetFiles("*").Count > 0;
        }

        /// <summary>
        /// Previews only the top-left quarter of each dimension of a texture, filled into 700 x
        /// 700. For a 2000 x 1600 texture, the crop is the 500 x 400 corner at (0, 0).
        /// </summary>
        protected override BitmapSource GetManipulatedImage(string path)
        {
            var imageSize = ImagingUtils.GetImageSizeInPixel(path);
            var imagePreparer = new ImagePreparer(path, null)
            {
                CropRect = new Rect(0, 0, imageSize.Width / 4, imageSize.Height / 4),
                DestinationSize = new Size(700, 700),
                Stretch = ImagePreparerStretch.UniformToFill
            };

            using (var image = imagePreparer.GetPreparedImage())
                return image.BitmapSource;
        }

        protected override void SelectOption(object argument)
        {
            // The texture is stored on the current order line rather than on the view state. A
            // non-string argument therefore stores null.
            OrderLine orderLine = ViewNavigator.ViewState.GetCurrentOrderLine();
            orderLine.Texture = argument as string;
            ViewNavigator.ActivateNextView();
        }
    }

    internal class CopySelectedPhotoFromGalleryViewStep : ExecuteRelayJobViewStep
    {
        public readonly DirectoryInfoEx destinationDir;

        public CopySelectedPhotoFromGalleryViewStep(string destinationFullPath)
        {
            destinationDir = new DirectoryInfoEx(destinationFullPath, true);
        }

        /// <summary>
        /// Replaces whatever the destination holds with at most one file: the photo picked in the
        /// gallery, under its original file name.
        /// </summary>
        protected override void OnExecute()
        {
            var viewState = ViewNavigator.ViewState;
            string resourcePath = viewState.SelectedPhotoFromGallery;
            // The destination is emptied before the copy. It stays empty when no gallery photo was
            // selected or the selected file no longer exists.
            destinationDir.SafeDeleteContent();

            if (resourcePath != null && File.Exists(resourcePath))
                File.Copy(resourcePath, destinationDir.GetChildFile(Path.GetFileName(resourcePath)).FullName, true);
        }
    }

    internal class PrepareCacheOfPhotosViewStep : ExecuteJobViewStep
    {
        public readonly DirectoryInfoEx directory;

        public PrepareCacheOfPhotosViewStep(string directoryFullPath)
        {
            directory = new DirectoryInfoEx(directoryFullPath,true);
        }

        protected override bool Display()
        {
            // Display runs the full recursive scan, and OnExecute repeats it. The job therefore
            // works on the files missing at execution time.
            return directory.Exists && PrepareCacheOfPhotosJob.HasToPrepare(directory.FullName);
        }

        protected override Job GetJob()
        {
            return new PrepareCacheOfPhotosJob(directory.FullName);
        }

        private class PrepareCacheOfPhotosJob : Job
        {
            public readonly DirectoryInfoEx directory;

            public PrepareCacheOfPhotosJob(string directoryFullPath)
            {
                directory = new DirectoryInfoEx(directoryFullPath,true);
            }

            /// <summary>
            /// Collects .jpg, .tif, .bmp and .png files in the directory and all subdirectories. It
            /// keeps only those without a sibling of the same name ending in .tiny. For example,
            /// a/b.jpg counts as missing until a/b.tiny exists.
            /// </summary>
            public static List<FileInfoEx> GetMissingFiles(string directoryFullPath)
            {
                var patterns = new[] { "*.jpg", "*.tif", "*.bmp", "*.png" };
                var filePaths = new List<string>();

                foreach (var pattern in patterns)
                    filePaths.AddRange(Directory.GetFiles(directoryFullPath, pattern, SearchOption.AllDirectories));

                return filePaths
                    .Select(x => new FileInfoEx(x))
                    .Where(x => !x.GetFileWithChangedExtension(".tiny").Exists)
                    .ToList();
            }

            public static bool HasToPrepare(string directoryFullPath)
            {
                return GetMissingFiles(directoryFullPath).Count > 0;
            }

            /// <summary>
            /// Creates each missing .tiny file by opening the source resized against 1000 x 1000 in
            /// Inner mode. The result is saved in JPEG format with the value 90.
            /// </summary>
            protected override void OnExecute()
            {
                var missingFiles = GetMissingFiles(directory.FullName);

                if (missingFiles.Count == 0)
                    return;

                int index = 0;

                foreach (var missingFile in missingFiles)
                {
                    try
                    {
                        var destination = missingFile.GetFileWithChangedExtension(".tiny");

                        using (var image = ImagingUtils.OpenResizedImage(missingFile.FullName,
                            new Size(1000, 1000), ImageDecodeResizeMode.Inner))
                            image.Save(destination.FullName, ImageFileFormat.Jpg, 90);
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to open or save is only logged. The loop goes on with
                        // the rest, and that file stays missing for the next scan.
                        Logger.Error(ex);
                    }
                    finally
                    {
                        // Progress is reported in finally, so failed files count too. With 3
                        // files, the calls are 1/3, 2/3 and 3/3.
                        ReportProgress(++index, missingFiles.Count);
                    }
                }
            }
        }
    }

    internal class AskForGalvorioOrderTypeViewStep : SelectOptionViewStep
    {
        public AskForGalvorioOrderTypeViewStep()
        {
            Title = "S_Views_AskForGalvorioOrderType_Message";
        }

        /// <summary>
        /// Offers options by product. A Builder product tagged TextOnly gets only TextOnly. One
        /// tagged PhotoAndText gets only PhotoAndText, and the TextOnly tag is checked first. An
        /// untagged Builder product gets TextOnly and PhotoAndText. A null or non-Builder product
        /// gets all three types, PhotoOnly included.
        /// </summary>
        protected override void AddOptions(Action<Option> add)
        {
            var product = ViewNavigator.ViewState.Product;
            if (product != null && product.DesignMode == ProductDesignMode.Builder)
            {
                if (product.HasObjectTag("TextOnly"))
                {
                    // The single-option branches pass an empty ButtonContentContext with no label
                    // or icon.
                    add(new Option(new ButtonContentContext(), GalvorioOrderType.TextOnly));
                }
                else if (product.HasObjectTag("PhotoAndText"))
                {
                    add(new Option(new ButtonContentContext(), GalvorioOrderType.PhotoAndText));
                }
                else
                {
                    add(new Option(new ButtonContentContext("S_Views_AskForGalvorioOrderType_TextOnly")
                        {Icon = GetImageHelper.GetImage("Icons/GalvorioOrderTypeTextOnly.png", false)},
                        GalvorioOrderType.TextOnly));
                    add(new Option(new ButtonContentContext("S_Views_AskForGalvorioOrderType_PhotoAndText")
                        {Icon = GetImageHelper.GetImage("Icons/GalvorioOrderTypePhotoAndText.png", false)},
                        GalvorioOrderType.PhotoAndText));
                }
            }
            else
            {
                add(new Option(new ButtonContentContext("S_Views_AskForGalvorioOrderType_TextOnly")
                    {Icon = GetImageHelper.GetImage("Icons/GalvorioOrderTypeTextOnly.png", false)},
                    GalvorioOrderType.TextOnly));
                add(new Option(new ButtonContentContext("S_Views_AskForGalvorioOrderType_PhotoOnly")
                    {Icon = GetImageHelper.GetImage("Icons/GalvorioOrderTypePhotoOnly.png", false)},
                    GalvorioOrderType.PhotoOnly));
                add(new Option(new ButtonContentContext("S_Views_AskForGalvorioOrderType_PhotoAndText")
                    {Icon = GetImageHelper.GetImage("Icons/GalvorioOrderTypePhotoAndText.png", false)},
                    GalvorioOrderType.PhotoAndText));
            }
        }

        /// <summary>
        /// Display is true only on Galvorio or Welsalio systems, and only when the wizard is not
        /// limited to texture selection.
        /// </summary>
        protected override bool Display()
        {
            if (!DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio)
                return false;
            if (ViewNavigator.ViewState.SelectTextureOnly)
                return false;
            return true;
        }

        protected override void SelectOption(object argument)
        {
            var galvorioOrderType = (GalvorioOrderType) argument;
            var viewNavigator = ViewNavigator;
            var viewState = viewNavigator.ViewState;
            viewState.GalvorioOrderType = galvorioOrderType;
            // Only TextOnly sets SelectNoImage to true. The reset keeps a TextOnly choice from an
            // earlier pass from carrying over when another type is picked now.
            viewState.SelectNoImage = false; //in casul cand se parcurge wizardul de doua ori
            switch (galvorioOrderType)
            {
                case GalvorioOrderType.TextOnly:
                    viewState.SelectNoImage = true;
                    break;
            }

            viewNavigator.ActivateNextView();
        }
    }

    internal class AskForSelectTextureViewStep : NextOperationViewStep
    {
        public AskForSelectTextureViewStep()
        {
            Title = string.Empty;
            DisplayButtonBar = true;
            ForceHideActivateNextViewButton = true;
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        /// <summary>
        /// Display shows the yes/no question only on Galvorio or Welsalio systems outside
        /// texture-only mode. It also needs at least one file in the textures directory, which is
        /// the same count SelectTextureViewStep falls back to.
        /// </summary>
        protected override bool Display()
        {
            if (!DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio)
                return false;
            if (ViewNavigator.ViewState.SelectTextureOnly)
                return false;
            return DiLandRepository.Current.TexturesDirectory.GetFiles("*").Count > 0;
        }

        protected override string GetMessage()
        {
            return "S_Views_AskForSelectTexture_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Texts_Yes", () => Continue(true));
            yield return new NextOperationItem("S_Texts_No", () => Continue(false));
        }

        /// <summary>
        /// Either button stores a non-null HasToSelectTexture. That value then replaces the
        /// file-count fallback in SelectTextureViewStep.Display.
        /// </summary>
        private void Continue(bool result)
        {
            ViewNavigator.ViewState.HasToSelectTexture = result;
            ViewNavigator.ActivateNextView();
        }
    }

    internal class InsertGalvorioTextToAddViewStep : InputValueViewStep
    {
        public InsertGalvorioTextToAddViewStep()
        {
            Title = string.Empty;
        }

        /// <summary>
        /// Display needs a Galvorio or Welsalio system and a product that is null or not in Builder
        /// mode. Among order types, only TextOnly and PhotoAndText pass, so PhotoOnly or an unset
        /// type gives false.
        /// </summary>
        protected override bool Display()
        {
            if (!DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio)
                return false;
            var product = ViewNavigator.ViewState.Product;
            if (product != null && product.DesignMode == ProductDesignMode.Builder)
                return false;
            if (ViewNavigator.ViewState.GalvorioOrderType == GalvorioOrderType.TextOnly)
                return true;
            if (ViewNavigator.ViewState.GalvorioOrderType == GalvorioOrderType.PhotoAndText)
                return true;
            return false;
        }

        protected override string GetHeader()
        {
            return "S_Views_InsertGalvorioTextToAdd_Header";
        }

        /// <summary>
        /// Any value, empty included, is stored as GalvorioTextToAdd and accepted by returning
        /// true.
        /// </summary>
        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            var viewState = ViewNavigator.ViewState;
            viewState.GalvorioTextToAdd = value;
            return true;
        }
    }
}
