/*
 * Wraps one social network photo as an order photo item whose image data is fetched on demand. The
 * thumbnail and width-specific downloads are handed out as DownloadFile entries. Their completion
 * callbacks record image info and then notify the caller. Copy later fills the full-size file,
 * either by copying a file already cached under the original's id or by downloading the original.
 * Cached files sit in the order's preview directory, named from a hash of the id plus this item's
 * GUID file name. UpdateInfo takes effect at most once per item.
 */
using System;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Components;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Libraries;
using ValnoRa.DiLand.SocialNetworks;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
  internal class SocialNetworkPhotoItem : PhotoItem
  {
    private readonly FileInfoEx fullFile;

    private readonly string fullFileName;

    private readonly SocialNetworkPhoto photo;

    /// <summary>
    /// Set once UpdateInfo has seen an existing file; after that, further calls change nothing.
    /// </summary>
    private bool infoUpdated;

    private readonly object updateInfoSyncObject = new object();

    public SocialNetworkPhotoItem( Order order, SocialNetworkPhoto photo, MediaGroup parent )
      : base( order, parent )
    {
      this.photo = photo;

      // The photo's reported dimensions are used up front, so UpdateInfo reads the file only when
      // this size is empty or its width is not positive.
      this.PixelSize = new Size( photo.Width, photo.Height );
      // A random GUID name keeps each item's full-size file distinct in the shared directory, even
      // for photos with equal names.
      this.fullFileName = Guid.NewGuid().ToString() + ".jpg";
      this.fullFile = order.FullImagesDirectory.GetChildFile( this.fullFileName );

      if( photo.CreationTime.HasValue )
      {
        this.DateTaken = photo.CreationTime.Value;
      }
    }

    public override string ComparisionId
    {
      get { return this.photo.Name; }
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
      get { return this.photo.Name; }
    }

    protected override string FullFileName
    {
      get { return this.fullFileName; }
    }

    public override void Copy()
    {
      // Only selected items are fetched, and an existing full file is never fetched again, so a
      // repeated call after success does nothing.
      if( this.Selected && !this.fullFile.Exists )
      {
        var code = this.photo.GetOriginalFileId();
        var downloadedFile = this.GetDownloadedFileById( code );

        // A file already cached under the original's id is copied instead of being downloaded
        // again.
        if( downloadedFile.Exists )
        {
          downloadedFile.CopyThroughtTo( this.fullFile.FullName );
        }
        else
        {
          try
          {
            this.photo.DownloadOriginalFile( this.fullFile.FullName );
          }
          catch( Exception ex )
          {
            // A failed download is logged and returns early, leaving Copied unset.
            Logger.Error( ex );

            // Eitr original download non funziona.

            return;
          }
        }

        // Info, rotation handling and Copied follow only when the full file is actually on disk.
        if( this.fullFile.Exists )
        {
          // Runs before the rotation check, which compares the file's real size against PixelSize.
          this.UpdateInfo( this.fullFile );
          this.UpdateAfterDownloadForExifRotation( this.fullFile );

          this.UpdateAfterDelayedCopy();

          this.Copied = true;
        }
      }
    }

    public override void GenerateBetterThumb()
    {
      // Builds the thumbnail once from the downloaded thumb file: Angle is reset to 0 and a
      // 200×200 image is generated, and hasThumb stops later calls from repeating this.
      this.Initialize();

      if( !this.hasThumb && this.thumbFile.Exists )
      {
        this.Angle = 0;

        this.UpdateInfo( this.thumbFile );
        this.GenerateByWidth( new Size( 200, 200 ), 50, true, null, true );

        this.hasThumb = true;
      }
    }

    /// <summary>
    /// For a code c, the name is "WEB_" + hash(c) + "_" + this item's GUID name. The same code
    /// therefore always maps to the same file for this item, but a clone gets a different file.
    /// </summary>
    public FileInfoEx GetDownloadedFileById( string code )
    {
      return this.order.PreviewImagesDirectory.GetChildFile( "WEB_" + StringUtils.Hash( code ) + "_" + this.fullFileName );
    }

    public override DownloadFile GetDownloadThumbnailFileEntry( Action<MediaItem> onNext )
    {
      // Returns null when the thumb is already on disk. A prepared HTTP request from the photo is
      // preferred, with the plain thumbnail URI as the fallback. On completion, info is read from
      // the thumb and onNext receives this item.
      if( !this.thumbFile.Exists )
      {
        var httpWebRequest = this.photo.GetThumbnailHttpWebRequest();

        if( httpWebRequest != null )
        {
          return new DownloadFile( httpWebRequest, this.thumbFile.FullName, () => { this.UpdateInfo( this.thumbFile ); onNext( this ); } );
        }
        else
        {
          var uri = this.photo.GetThumbnailUri();

          return new DownloadFile( uri, this.thumbFile.FullName, () => { this.UpdateInfo( this.thumbFile ); onNext( this ); } );
        }
      }

      return null;
    }

    public override DownloadFile GetDownloadTinyFileEntry( Action<MediaItem> onNext )
    {
      // Nothing is requested until ThumbnailSize has a positive width. The width is truncated, so
      // 149.7 becomes 149, and it selects the photo's size id. Null is returned when that file is
      // already cached.
      if( this.ThumbnailSize.Width > 0 )
      {
        int width = ( int )this.ThumbnailSize.Width;

        var code = this.photo.GetIdByWidth( width );
        var downloadedFile = this.GetDownloadedFileById( code );

        if( !downloadedFile.Exists )
        {
          var httpWebRequest = this.photo.GetHttpWebRequestByWidth( width );

          if( httpWebRequest != null )
          {
            return new DownloadFile( httpWebRequest, downloadedFile.FullName, () => { this.UpdateInfo( downloadedFile ); onNext( this ); } );
          }
          else
          {
            var uri = this.photo.GetUriByWidth( width );

            return new DownloadFile( uri, downloadedFile.FullName, () => { this.UpdateInfo( downloadedFile ); onNext( this ); } );
          }
        }
      }

      return null;
    }

    protected override OrderLineImage CreateOrderLineImage()
    {
      return new OrderImageOrderLineImage( this.order.Session )
      {
        OriginalFileName = this.photo.Name,
        FileName = this.fullFileName
      };
    }

    protected override PhotoItem GetClonedInternal()
    {
      // The clone generates a fresh GUID name, so it shares neither the full file nor the cached
      // downloads with this item.
      return new SocialNetworkPhotoItem( this.order, this.photo, this.Parent );
    }

    protected override FileInfoEx GetFileToUseByWidth( int width )
    {
      // The full file is used once present; otherwise the cached file for the width's id is
      // returned, whether or not it has been downloaded yet.
      if( this.fullFile.Exists )
        return this.fullFile;

      var code = this.photo.GetIdByWidth( width );

      return this.GetDownloadedFileById( code );
    }

    /// <summary>
    /// Handles two cases. With no EXIF rotation, a file whose orientation differs from PixelSize
    /// (for example, 3000×2000 reported but 2000×3000 on disk) replaces PixelSize and resets the
    /// crop. With a rotation while Angle is 0, the pixels are rotated and saved over the full file
    /// as JPEG quality 90; if that fails, PixelSize takes the file's size and the crop is reset.
    /// </summary>
    private void UpdateAfterDownloadForExifRotation( FileInfoEx file )
    {
      lock( this )
      {
        var angle = ImagingUtils.GetExifRotationAngle( file.FullName );
        var size = ImagingUtils.GetImageSizeInPixel( file.FullName );

        if( angle == 0 && !SizeUtils.HaveSameOrientations( this.PixelSize, size ) )
        {
          this.PixelSize = size;
          this.ResetCrop();
        }
        else if( this.Angle == 0 && angle != 0 )
        {
          try
          {
            // Nel caso di download diretto, l'immagine può contenere Exif tag di rotazione.
            // Rielaboriamo l'immagine in modo da avere delle informazioni utili per il renderer che non ha la stessa routine di riconoscimento delle foto ruotate.

            using( var img = ImagingUtils.OpenImage( file.FullName ) )
            {
              img.Rotate( angle );
              img.Save( this.fullFile.FullName, ImageFileFormat.Jpg, 90 );
            }
          }
          catch
          {
            this.PixelSize = size;
            this.ResetCrop();
          }
        }
      }
    }

    private void UpdateInfo( FileInfoEx file )
    {
      // Uses a lock separate from the rotation step. A call for a missing file leaves infoUpdated
      // false, so a later existing file can still supply size and crop.
      lock( this.updateInfoSyncObject )
      {
        if( !this.infoUpdated && file.Exists )
        {
          if( this.PixelSize.IsEmpty || this.PixelSize.Width <= 0 )
            this.PixelSize = ImagingUtils.GetImageSizeInPixel( file.FullName );

          this.UpdateCrop();

          this.infoUpdated = true;
        }
      }
    }
  }
}
