/*
 * Shows the end-of-order screen with a picture from the configured end-order image file and the
 * configured message. The picture is assigned through WpfAnimatedGif, so an animated file plays.
 * Nothing needs confirming, so Confirm always returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.WindowsApp;
using System.Windows.Media.Imaging;
using WpfAnimatedGif;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  public class EndOrderImageView : OrderViewBase, IConfirmable
  {
    static EndOrderImageView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(EndOrderImageView), new FrameworkPropertyMetadata(typeof(EndOrderImageView)));
    }

    public EndOrderImageView()
    {

    }

    public string Message
    {
      get { return (string)GetValue(MessageProperty); }
      set { SetValue(MessageProperty, value); }
    }

    public static readonly DependencyProperty MessageProperty =
      DependencyProperty.Register("Message", typeof(string), typeof(EndOrderImageView), new PropertyMetadata(""));

    #region Overrides

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // The as cast leaves image null when the template has no Image part by that name, and
      // OnLoaded then skips the picture.
      image = GetTemplateChild("PART_EndOrderImage") as Image;
    }

    protected override void OnLoaded()
    {
      base.OnLoaded();

      if (image != null)
      {

        BitmapImage bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.UriSource = new Uri(DiLandApp.Core.FileSystemEntries.EndOrderImageFile.FullName);
        // OnLoad reads the whole file into memory at EndInit, so the file is not kept open
        // afterward.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.EndInit();

        ImageBehavior.SetAnimatedSource(image, bitmap);
      }

      // The message is set whether or not the image part exists.
      Message = DiLandApp.Core.Settings.EndOrderImageMessage;
    }
    #endregion

    #region IConfirmable Members

    public bool Confirm()
    {
      return true;
    }

    #endregion

    private Image image;
  }
}
