/*
 * Represents one image on a WIA device as an order photo item. The image is pulled from the device
 * into the order's full images directory the first time it is needed, either when a selected item
 * is copied or when its thumbnail is generated. Size, date taken and EXIF rotation are then read
 * once from the saved file. Device saves are serialized through one static lock shared by every
 * item of this type.
 */
using System;
using System.IO;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Libraries;
using DateTime = System.DateTime;
using Path = System.IO.Path;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
  internal class WiaDeviceItemPhotoItem : PhotoItem
  {
    /// <summary>
    /// Static, so at most one device save runs at a time across all instances.
    /// </summary>
    private static object saveWiaFileSyncObject = new object();

    private readonly FileInfoEx fullFile;

    private readonly string fullFileName;

    private readonly WIA.Item item;

    private readonly string name;

    /// <summary>
    /// Cleared on the first load, so properties are read from the file only once per item.
    /// </summary>
    private bool hasToLoadProps = true;

    public WiaDeviceItemPhotoItem( Order order, WIA.Item item, MediaGroup parent )
      : base( order, parent )
    {
      this.item = item;
      // Joins the item's name and extension; for example, "IMG_1" and "jpg" give "IMG_1.jpg".
      this.name = Path.ChangeExtension( item.GetName(), item.GetExtension() );
      this.fullFileName = Path.ChangeExtension( Guid.NewGuid().ToString(), ".jpg" );
      this.fullFile = order.FullImagesDirectory.GetChildFile( this.fullFileName );
    }

    public override string ComparisionId
    {
      get { return this.name; }
    }

    public override bool Exists
    {
      get { return true; }
    }

    public override FileInfoEx FullFile
    {
      get { return this.fullFile; }
    }

    public override string GroupComparisionId
    {
      get { return "aaa"; }
    }

    public override string Name
    {
      get { return this.name; }
    }

    protected override string FullFileName
    {
      get { return this.fullFileName; }
    }

    public override void Copy()
    {
      if( this.Selected )
      {
        this.CopyLocal();

        this.Copied = true;
      }
    }

    public override void CopyLocal()
    {
      // Skipped when the full file exists. The device saves to a temporary file that is then moved
      // to the full file's path, so the final name refers to a finished save; properties load only
      // after this first save.
      if( !this.fullFile.Exists )
      {
        var newFile = this.fullFile.GetNewTemporary();

        lock( saveWiaFileSyncObject )
        {
          this.item.Save( newFile.FullName );
        }

        newFile.MoveTo( this.fullFile.FullName, true );

        this.LoadPropsFromFile( this.fullFile );
      }
    }

    public override void GenerateThumbnailInternal()
    {
      // Ensures the full file exists first. An embedded thumbnail, when one is found, becomes the
      // thumb file at JPEG quality 90 and sets hasThumb; tiny and preview files are generated
      // either way.
      this.CopyLocal();

      using( var img = ImagingUtils.GetEmbeddedThumbnail( this.fullFile.FullName ) )
      {
        if( img != null )
        {
          img.Save( this.thumbFile.FullName, ImageFileFormat.Jpg, 90 );

          this.hasThumb = true;
        }
      }

      this.GenerateTiny( false );
      this.GeneratePreviewFiles( false );
    }

    protected override OrderLineImage CreateOrderLineImage()
    {
      return new OrderImageOrderLineImage( this.order.Session )
      {
        OriginalFileName = this.name,
        FileName = this.fullFileName
      };
    }

    protected override PhotoItem GetClonedInternal()
    {
      return new WiaDeviceItemPhotoItem( this.order, this.item, this.Parent );
    }

    protected override FileInfoEx GetFileToUseByWidth( int width )
    {
      return this.fullFile;
    }

    private void LoadPropsFromFile( FileInfoEx file )
    {
      if( this.hasToLoadProps )
      {
        this.hasToLoadProps = false;

        this.PixelSize = ImagingUtils.GetImageSizeInPixel( file.FullName );

        var dateTaken = ImagingUtils.GetExifDateTaken( file.FullName );

        if( dateTaken.HasValue )
        {
          this.DateTaken = dateTaken.Value;
        }

        this.Angle = ImagingUtils.GetExifRotationAngle( file.FullName );

        // For a 90° or 270° rotation the size is swapped, so 4000×3000 becomes 3000×4000 and
        // PixelSize matches the upright image; 0° or 180° leaves it unchanged.
        if( this.Angle % 180 != 0 )
          this.PixelSize = this.PixelSize.GetInvertedSize();

        // Runs only after size and angle are known, and before the crop is updated.
        this.Initialize();

        this.UpdateCrop();
      }
    }
  }
}
