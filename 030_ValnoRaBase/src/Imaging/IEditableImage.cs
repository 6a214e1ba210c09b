/*
 * Contract for an image under interactive editing that extends INotifyPropertyChanged and adds
 * three events, raised for crop changes, crop-command requests and a new inside-crop image. It
 * groups crop state (rectangle, size, free or fixed crop, whether the default crop changed, reset)
 * with fine rotation, red-eye marks and their undo, preview mode and preview controls, frame
 * switching and texts. AddRedEye takes the marked rectangle together with the rectangle of the
 * original image it is measured against. The read-only flags let a view decide what to offer
 * without knowing the implementation.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ValnoRa.Base.Controls;

namespace ValnoRa.Base.Imaging
{
    public interface IEditableImage : INotifyPropertyChanged
    {
        event EventHandler CropChanged;
        event EventHandler CropCommandRequested;
        event EventHandler InsideCropImageChanged;

        bool ApplyCrop { get; }
        bool Banned { get; }
        bool CanAdjustCrop { get; }
        bool Corrected { get; }
        int CropCommand { get; set; }
        Rect CropRect { get; set; }
        Size CropSize { get; }
        int FineRotationAngle { get; set; }
        bool HasFrame { get; }
        bool HasPreviewControl { get; }
        ImageSource Image { get; }
        ImageSource InsideCropImage { get; }
        bool IsDefaultCropChanged { get; }
        bool IsFreeCrop { get; }
        double PixelHeight { get; }
        double PixelWidth { get; }
        PhotoPreviewMode PreviewMode { get; set; }
        bool ShowCrop { get; }
        bool SupportsPreviewUIElement { get; }
        string Texts { get; set; }

        void AddRedEye(Rect rect, Rect originalImageRect);
        ImageSource GetImage(string name);
        FrameworkElement GetInsideCropElement(Size parentElementSize);
        FrameworkElement GetPreviewControl(string tag, Size maxSize);
        ImageSource GetTiltImage(string name);
        void ResetCrop();
        void SetChanged();
        void SwitchProductAndFrame();
        void UndoLastRedEye();
        void UpdateOrderLineImage();
    }
}
