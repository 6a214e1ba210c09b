/*
 * Base for steps where the user picks one easy-print option. PassThrough rebuilds the option list
 * from the current product's gadget through the subclass's GetOptions. AddOptions then turns each
 * entry into an Option whose title is the localized name and, when priced, whose content shows the
 * extra price. Display hides the step when the list is empty. Helpers look up icons in the
 * easy-print directory and compose a 780x340 preview from layered PNG files and gray placeholders
 * for the gadget's boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal abstract class SelectEasyPrintProductOptionViewStep: SelectOptionViewStep
    {
        /// <summary>
        /// Filled only by PassThrough and cleared there first, so options from an earlier product
        /// never linger.
        /// </summary>
        private readonly List<EasyPrintProductOption> options = new List<EasyPrintProductOption>();
        protected abstract IEnumerable<EasyPrintProductOption> GetOptions(Com.Calmelio.Gadget gadget);

        public override void PassThrough()
        {
            // Base pass first, then the list is rebuilt for the product now in the view state.
            base.PassThrough();
            options.Clear();

            var product = ViewNavigator.ViewState.Product as EasyPrintProduct;
            if (product != null)
            {
                var gadget = product.GetGadget();

                if (gadget != null)
                {
                    foreach (var option in GetOptions(gadget))
                    {
                        options.Add(option);
                    }
                }
            }
        }

        protected override void AddOptions(Action<Option> add)
        {
            foreach (var option in options)
            {
                var optionToUse = option;
                // Decorates the button context: the title always comes from the option name in the
                // current language, and content is set only for a positive additional price.
                Func<ButtonContentContext, ButtonContentContext> f = (context) =>
                    {
                        context.Title = DomainHelper.GetEasyPrintText(optionToUse.Name,
                                                                      ViewNavigator.ViewState.LocManager.
                                                                          CurrentLanguage);

                        if (optionToUse.AdditionalUnitPrice > 0)
                        {
                            context.Content = ViewNavigator.ViewState.LocManager.GetString(
                                "S_Views_SelectEasyPrintProductOption_AdditionalPrice", optionToUse.AdditionalUnitPrice);
                        }

                        return context;
                    };
                // The option itself is passed as the third argument, which matches the cast in the
                // subclasses' SelectOption.
                var new_option=new Option(optionToUse.GetContextFunc,f, option);
                add(new_option);
            }
        }

        protected override bool Display()
        {
            // With no options the step is hidden whatever the base decides.
            if (options.Count == 0)
            {
                return false;
            }

            return base.Display();
        }

        /// <summary>
        /// Returns the first listed file that exists in the easy-print directory, or null when none
        /// does.
        /// </summary>
        protected ImageSource GetFirstExistingFileImage(params string[] fileNames)
        {
            foreach (var name in fileNames)
            {
                var file = DiLandRepository.Current.EasyPrintDirectory.GetChildFile(name);
                if (file.Exists)
                {
                    return ImagingUtils.GetBitmapImage(file.FullName, true);
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the option count when it is 12 or less, otherwise divides by 2, 3, … plus one
        /// until the result fits: 30 options give 30/2+1=16, then 30/3+1=11, so 11; 25 give 13,
        /// then 9. Zero options return 0.
        /// </summary>
        protected override int GetMaxOptionsPerPage()
        {
            var max = options.Count;

            var tempDivisor = 2;
            while (max > 12)
            {
                max = (options.Count / tempDivisor++) + 1;
            }

            return max;
        }

        protected FrameworkElement GetPreviewControl(Com.Calmelio.Gadget gadget, string color, string graphics)
        {
            // Children draw in the order they are added, so the layers run from background files
            // (§fo, then §fg) to the box canvas to border files (§mg, then §mo).
            var grid = new Grid
            {
                ClipToBounds = true,
                Background = Brushes.Gray,
                Width = 780,
                Height = 340,
            };

            var folderImagesBG = GetImages(gadget.Nome, color, graphics, "§fo");
            folderImagesBG.AddRange(GetImages(gadget.Nome, color, graphics, "§fg"));

            foreach (var file in folderImagesBG)
            {
                // GetImages already returns only existing files, so this check only repeats that
                // filter.
                if (file.Exists)
                {
                    var image = new Image
                                    {
                                        Source = ImagingUtils.GetBitmapImage(file.FullName, false),
                                        Width = grid.Width,
                                        Height = grid.Height
                                    };
                    grid.Children.Add(image);
                }
            }

            //BOX INFO
            {
                // Each gadget box becomes a gray rectangle at its AntRect position on a canvas the
                // size of the grid.
                var canvas = new Canvas { Width = grid.Width, Height = grid.Height };
                foreach (var box in gadget.BoxInfoO)
                {
                    var rect = new Grid
                    {
                        Background = Brushes.Gray,
                        Width = box.AntRect.Width,
                        Height = box.AntRect.Height
                    };
                    Canvas.SetTop(rect, box.AntRect.Top);
                    Canvas.SetLeft(rect, box.AntRect.Left);
                    canvas.Children.Add(rect);
                }

                grid.Children.Add(canvas);

                //BORDERS

                var folderImagesFG = GetImages(gadget.Nome, color, graphics, "§mg");
                folderImagesFG.AddRange(GetImages(gadget.Nome, color, graphics, "§mo"));

                foreach (var file in folderImagesFG)
                {
                    if (file.Exists)
                    {
                        var image = new Image
                                        {
                                            Source = ImagingUtils.GetBitmapImage(file.FullName, false),
                                            Width = grid.Width,
                                            Height = grid.Height
                                        };
                        grid.Children.Add(image);
                    }
                }

                return grid;
            }
        }

        /// <summary>
        /// Tries eight names: an optional "=o" as the outer loop, then an optional "-colour", then
        /// an optional "_graphics" as the inner loop. For name N, colour c, graphics g and type §fo
        /// it tries N§fo1.png, N_g§fo1.png, N-c§fo1.png and N-c_g§fo1.png, then the same four with
        /// "=o" after N. It keeps those that exist.
        /// </summary>
        private List<FileInfoEx> GetImages(string nome, string colore, string grafica, string tipo)
        {
            var l = new List<FileInfoEx>();

            var versi = new List<string> { string.Empty, "=o" };
            var colori = new List<string> { string.Empty, "-" + colore };
            var grafiche = new List<string> { string.Empty, "_" + grafica };

            foreach (var verso in versi)
            {
                foreach (var col in colori)
                {
                    foreach (var graf in grafiche)
                    {
                        var f = GetSingleImage(nome, verso, col, graf, tipo);

                        if (f != null)
                        {
                            l.Add(f);
                        }
                    }
                }
            }
            return l;
        }

        private FileInfoEx GetSingleImage(string nome, string verso, string colore, string grafica, string tipo)
        {
            // Fixed at 1, so the preview only ever uses first-page files.
            const int page = 1;

            var dir = DiLandRepository.Current.EasyPrintDirectory;

            var nomeFile =
                string.Format(@"{0}{1}{2}{3}{4}{5}.png", nome, verso, colore, grafica, tipo, page);

            var file = dir.GetChildFile(nomeFile);

            if (!file.Exists)
            {
                return null;
            }

            return file;
        }
    }
}
