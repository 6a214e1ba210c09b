/*
 * Presents one social network album as a browsable group. Its items are produced lazily:
 * enumeration loads the album's children, then yields sub-albums as nested groups of the same
 * type, followed by photos as photo items, each list sorted by name. Nested groups take this group
 * as parent, so the tree recurses as deep as the albums go.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.SocialNetworks;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
  internal class SocialNetworkAlbumMediaGroup : MediaGroup
  {
    private readonly SocialNetworkAlbum album;

    private readonly Order order;

    public SocialNetworkAlbumMediaGroup( Order order, SocialNetworkAlbum album, MediaGroup parent )
      : base( parent )
    {
      this.order = order;
      this.album = album;
    }

    public override string Name
    {
      get { return this.album.Name; }
    }

    public override FrameworkElement CreateControl()
    {
      return new ShellFolderControl();
    }

    protected override IEnumerable<MediaItem> EnumItems()
    {
      int i = 0;

      // Runs on every enumeration, before ChildAlbums and Photos are read.
      this.album.LoadChildren();

      foreach( var childAlbum in this.album.ChildAlbums.OrderBy( x => x.Name ) )
      {
        yield return new SocialNetworkAlbumMediaGroup( this.order, childAlbum, this ) { SystemPosition = 0, Position = i++ };
      }

      foreach( var photo in this.album.Photos.OrderBy( x => x.Name ) )
      {
        yield return new SocialNetworkPhotoItem( this.order, photo, this ) { SystemPosition = 1, Position = i++ };
      }
    }
  }
}
