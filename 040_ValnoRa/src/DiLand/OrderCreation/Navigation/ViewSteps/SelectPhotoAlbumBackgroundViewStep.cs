/*
 * Offers white or black as the photo album background and stores the chosen string in
 * PhotoAlbumBackground. Each button previews its colour with a 1000 by 1000 grid filled by the
 * brush. The step shows whenever the product is a photo album.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectPhotoAlbumBackgroundViewStep : SelectOptionViewStep
    {
        public SelectPhotoAlbumBackgroundViewStep()
        {
            Title = "S_Views_SelectBackground_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ButtonContentContext("S_Views_SelectPhotoAlbumBackground_Backgrounds_White") { PreviewControl = GetBackground(Brushes.White) }, "bianco"));
            add(new Option(new ButtonContentContext("S_Views_SelectPhotoAlbumBackground_Backgrounds_Black") { PreviewControl = GetBackground(Brushes.Black) }, "nero"));
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product.IsPhotoAlbum;
        }

        protected override void SelectOption(object argument)
        {
            // The argument is one of the two strings passed in AddOptions, so the cast holds for
            // options built by this step.
            ViewNavigator.ViewState.PhotoAlbumBackground = (string)argument;
            ViewNavigator.ActivateNextView();
        }

        private FrameworkElement GetBackground(Brush brush)
        {
            return new System.Windows.Controls.Grid
            {
                Background = brush,
                Width = 1000,
                Height = 1000
            };
        }
    }
}
