/*
 * Serves photos from a fixed gallery directory. After the directory is checked and a photo cache
 * is prepared, the user picks a photo. That photo is copied into the shared Bluetooth directory,
 * and the media group is then set there.
 */
#region Using Directives

using System.Collections.Generic;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class GalleryPhotoSource : PhotoSource
  {
    /// <summary>
    /// Set once in the constructor; IsValid and every view step use this path.
    /// </summary>
    private readonly DirectoryInfoEx directory;

    public GalleryPhotoSource(string path)
    {
      this.directory = new DirectoryInfoEx(path, false);
    }

    public override bool AutoSelectPhotos
    {
      get
      {
        //Photos gallery is always automatically selected (no select photo view is usually shown)
        return true;
      }
    }

    public override string Name
    {
      get { return "Gallery"; }
    }

    public override IEnumerable<OrderViewStep> GetViewSteps()
    {
      var tmpDir = DiLandApp.Core.FileSystemEntries.BluetoothDirectory;

      yield return new VerifyPhotoSourceDirectoryViewStep(this.directory.FullName);
      yield return new PhotoSourceDirectoryNotFoundViewStep();
      yield return new PrepareCacheOfPhotosViewStep(this.directory.FullName);
      yield return new SelectPhotoFromGalleryViewStep(this.directory.FullName);
      // Because the photo is copied into the shared directory, the media group is built from the
      // copy and not from the gallery itself.
      yield return new CopySelectedPhotoFromGalleryViewStep(tmpDir.FullName);
      yield return new SetMediaGroupViewStep(tmpDir.FullName);
    }

    public override bool IsValid()
    {
      return this.directory.Exists;
    }
  }
}
