/*
 * Offers six fixed photo album covers and stores the chosen cover name, such as "Cover 1", in
 * PhotoAlbumCover. Each option's name is both the stored value and the key for its preview image.
 * All six images are loaded from disk whenever the options are built.
 */
using System;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows.Media.Imaging;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectPhotoAlbumCoverViewStep : SelectOptionViewStep
    {
        public SelectPhotoAlbumCoverViewStep()
        {
            Title = "S_Views_SelectPhotoAlbumCover_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(GetOption("S_Views_SelectPhotoAlbumCover_Covers_GrigioSfumato", "Cover 1"));
            add(GetOption("S_Views_SelectPhotoAlbumCover_Covers_NeroStelle", "Cover 2"));
            add(GetOption("S_Views_SelectPhotoAlbumCover_Covers_Bianca", "Cover 3"));
            add(GetOption("S_Views_SelectPhotoAlbumCover_Covers_LegnoScuro", "Cover 4"));
            add(GetOption("S_Views_SelectPhotoAlbumCover_Covers_LegnoChiaro", "Cover 5"));
            add(GetOption("S_Views_SelectPhotoAlbumCover_Covers_NeroPelle", "Cover 6"));
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product.IsPhotoAlbum;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.PhotoAlbumCover = (string)argument;
            ViewNavigator.ActivateNextView();
        }

        private BitmapSource GetCoverImage(string name)
        {
            // For "Cover 3" this gives "base Cover 3.jpg". The file is looked up in the PhotoAlbum
            // folder of the special graphics directory and opened resized with a 1000 by 1000
            // size.
            var fileName = string.Format("base {0}.jpg", name);
            var file = DiLandRepository.Current.SpecialGraphicsDirectory.GetChildDirectory("PhotoAlbum").GetChildFile(fileName);
            return ImagingUtils.OpenResizedBitmapSource(file.FullName, new System.Windows.Size(1000, 1000));
        }

        private Option GetOption(string title, string fileName)
        {
            // The same fileName becomes the option argument, which SelectOption later casts back
            // to a string.
            return new Option(new ButtonContentContext(title) { Image = GetCoverImage(fileName) }, fileName);
        }
    }
}
