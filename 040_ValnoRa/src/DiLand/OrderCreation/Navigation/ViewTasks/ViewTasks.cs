/*
 * Defines OrderViewTask, the wizard task base typed to OrderViewState, and a task that adds a
 * Pictureplix product to the order. The task queues its steps in a fixed order: style, then
 * format, then e-mail, then creating the order line. The first three steps show only when
 * ShowPictureplixViewSteps is set. Each of them stores its choice on the view state or order, and
 * CreatePictureplixOrderLine then copies those choices into a new line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public abstract class OrderViewTask : ViewTask<OrderViewState>
    {
    }
}

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AddPictureplixProductViewTask : OrderViewTask
    {
        /// <summary>
        /// The order matters. CreatePictureplixOrderLine reads the style and format that the
        /// earlier steps store, so it must come last.
        /// </summary>
        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            //product details
            add(new SelectPictureplixProductStyleViewSteps());
            add(new SelectPictureplixProductFormatViewSteps());
            add(new TypeEmailForPictureplicProductViewStep());
            add(new CreatePictureplixOrderLine());
        }

        public override ViewStepPosition GetPreviousViewTaskPosition()
        {
            return ViewStepPosition.Previous;
        }
    }

    internal class CreatePictureplixOrderLine : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// Adds a Pictureplix line built from the chosen style and format and the order's upsell
        /// images.
        /// </summary>
        protected override void OnExecute()
        {
            var order = ViewNavigator.ViewState.Order;

            // If any line already carries a PictureplixProduct, nothing is added. Running the step
            // again therefore does not create a second line.
            if (order.Lines.Any(x => x.Product is PictureplixProduct))
                return;

            var viewState = ViewNavigator.ViewState;
            // The first PictureplixProduct in the session's product list is used, together with
            // its default output profile channel.
            var product = DomainHelper.GetAllProducts(order.Session).FirstOrDefault(x => x is PictureplixProduct);

            var orderLine = new OrderLine(order.Session)
            {
                Product = product,
                OutputProfileChannel = product.DefaultOutputProfileChannel,
                PictureplixProductStyle = viewState.PictureplixProductStyle,
                PictureplixProductFormat = viewState.PictureplixProductFormat
            };

            int index = 0;

            // Each upsell image is cloned rather than shared, and positions are renumbered from
            // zero in enumeration order. For example, three upsell images get positions 0, 1 and
            // 2, whatever positions they had before.
            foreach (var info in order.GetUpsellImages())
            {
                var copy = (OrderLineImage)info.Clone(true);
                copy.Position = index++;
                orderLine.Images.Add(copy);
            }

            order.Lines.Add(orderLine);
        }
    }

    internal class SelectPictureplixProductFormatViewSteps : SelectOptionViewStep
    {
        public SelectPictureplixProductFormatViewSteps()
        {
            Title = "S_Views_SelectPictureplixProductOrientation_Title";
        }

        /// <summary>
        /// The option arguments are fixed format strings. SelectOption stores the chosen one as
        /// PictureplixProductFormat.
        /// </summary>
        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ButtonContentContext("S_Texts_Portrait") { Icon = GetPictureplixImage("Portrait.png") }, "foP1"));
            add(new Option(new ButtonContentContext("S_Texts_Landscape") { Icon = GetPictureplixImage("Landscape.png") }, "foL1"));
            add(new Option(new ButtonContentContext("S_Texts_Square") { Icon = GetPictureplixImage("Square.png") }, "foS1"));
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.ShowPictureplixViewSteps;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.PictureplixProductFormat = (string)argument;
            ViewNavigator.ActivateNextView();
        }

        private System.Windows.Media.Imaging.BitmapSource GetPictureplixImage(string name)
        {
            return ImagingUtils.GetBitmapImageOrNull(DiLandApp.Core.FileSystemEntries.PictureplixDirectory.GetChildFile(name).FullName, true);
        }
    }

    internal class SelectPictureplixProductStyleViewSteps : SelectOptionViewStep
    {
        public SelectPictureplixProductStyleViewSteps()
        {
            Title = "S_Views_SelectPictureplixProductStyle_Title";
        }

        /// <summary>
        /// Reads styles.json from the Pictureplix directory and keeps entries with Active == 1,
        /// sorted by Sort ascending. Each entry becomes an option whose argument is its Id and
        /// whose icon is "&lt;Id&gt;.png" from the same directory.
        /// </summary>
        protected override void AddOptions(Action<Option> add)
        {
            DirectoryInfoEx directory = DiLandApp.Core.FileSystemEntries.PictureplixDirectory;
            FileInfoEx file = directory.GetChildFile("styles.json");
            var jsCategories = JsonConvert.DeserializeObject<List<PictureplixSyle>>(file.ReadAllText());

            foreach (var jsCategory in jsCategories.Where(x => x.Active == 1).OrderBy(x => x.Sort))
            {
                FileInfoEx imagePath = directory.GetChildFile(jsCategory.Id + ".png");

                add(new Option(new ButtonContentContext(jsCategory.Name)
                {
                    Content = jsCategory.Description,
                    Icon = ImagingUtils.GetBitmapImageOrNull(imagePath.FullName, true)
                }, jsCategory.Id));
            }
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.ShowPictureplixViewSteps;
        }

        protected override int GetMaxOptionsPerPage()
        {
            // Up to 8 style options are passed per page to the base step.
            return 8;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.PictureplixProductStyle = (string)argument;
            ViewNavigator.ActivateNextView();
        }

        private System.Windows.Media.Imaging.BitmapSource GetPictureplixImage(string name)
        {
            return ImagingUtils.GetBitmapImageOrNull(DiLandApp.Core.FileSystemEntries.PictureplixDirectory.GetChildFile(name).FullName, true);
        }

        /// <summary>
        /// Maps one styles.json entry. Id comes from the "api_id" key. The other properties bind by
        /// name, which Newtonsoft matches without regard to case.
        /// </summary>
        class PictureplixSyle
        {
            public int Active { get; set; }

            public string Description { get; set; }

            [JsonProperty("api_id")]
            public string Id { get; set; }

            public string Name { get; set; }

            public int Sort { get; set; }
        }
    }

    internal class TypeEmailForPictureplicProductViewStep : InputValueViewStep
    {
        public TypeEmailForPictureplicProductViewStep()
        {
            Title = "S_Texts_TypeYourEmail";
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.ShowPictureplixViewSteps;
        }

        protected override string GetDefaultValue()
        {
            // The field is pre-filled with the e-mail already on the order.
            return ViewNavigator.ViewState.Order.EndUserEmail;
        }

        protected override string GetHeader()
        {
            return "S_Views_TypeEmailForPictureplicProduct_Header";
        }

        protected override System.Windows.Media.Imaging.BitmapSource GetIcon()
        {
            return GetImageHelper.GetImage("Lanrenex", "Email.png", false);
        }

        /// <summary>
        /// The typed value is written to the order before validation, so an empty or invalid entry
        /// still replaces EndUserEmail.
        /// </summary>
        protected override bool OnInputValue(System.Windows.DependencyObject owner, string value)
        {
            var viewState = ViewNavigator.ViewState;
            viewState.Order.EndUserEmail = value;

            // An empty value is rejected without a message. A non-empty value that fails
            // IsValidEmail shows the invalid-address message and is also rejected.
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.IsValidEmail())
            {
                ViewUtils.DisplayMessage(owner, "S_Views_EndUserInformation_EndUserEmailIsInvalid", null);
                return false;
            }

            return true;
        }
    }
}
