namespace ValnoRa.Base.Imaging.Photos
{
    /// <summary>
    /// Values of IEditableImage.CropCommand, the crop move a photo asks its edit control to make.
    /// </summary>
    public static class CropCommand
    {
        public const int None = 0;
        public const int MoveUp = 1;
        public const int MoveDown = 2;
        public const int MoveLeft = 3;
        public const int MoveRight = 4;
        public const int ZoomIn = 5;
        public const int ZoomOut = 6;
        public const int Rotate = 7;
    }
}
