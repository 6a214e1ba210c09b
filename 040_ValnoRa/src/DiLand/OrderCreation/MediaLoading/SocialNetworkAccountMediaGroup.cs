/*
 * Builds the root group that lists a social network account's albums for browsing. Items are
 * produced lazily on enumeration. When exactly one album is given, the account level is skipped:
 * that album's children are loaded, and its sub-albums and then its photos are listed, each sorted
 * by name. Otherwise each album becomes a child group, in the collection's order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.SocialNetworks;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
  internal class SocialNetworkAccountMediaGroup : MediaGroup
  {
    private readonly ICollection<SocialNetworkAlbum> albums;

    private readonly Order order;

    /// <summary>
    /// The base receives a null parent, so this group is a root; the order is passed to every item
    /// it creates.
    /// </summary>
    public SocialNetworkAccountMediaGroup( Order order, ICollection<SocialNetworkAlbum> albums )
      : base( null )
    {
      this.order = order;
      this.albums = albums;
    }

    public override string Name
    {
      get { return "Account"; }
    }

    public override FrameworkElement CreateControl()
    {
      return new ShellFolderControl();
    }

    protected override IEnumerable<MediaItem> EnumItems()
    {
      int i = 0;

      // Albums get SystemPosition 0 and photos get 1, while Position counts across both. One album
      // holding 2 sub-albums and 3 photos yields Positions 0 to 4; an empty collection yields
      // nothing.
      if( albums.Count == 1 )
      {
        var album = albums.First();

        album.LoadChildren();

        foreach( var childAlbum in album.ChildAlbums.OrderBy( x => x.Name ) )
        {
          yield return new SocialNetworkAlbumMediaGroup( this.order, childAlbum, this ) { SystemPosition = 0, Position = i++ };
        }

        foreach( var photo in album.Photos.OrderBy( x => x.Name ) )
        {
          yield return new SocialNetworkPhotoItem( this.order, photo, this ) { SystemPosition = 1, Position = i++ };
        }
      }
      else
      {
        foreach( var album in this.albums )
        {
          yield return new SocialNetworkAlbumMediaGroup( this.order, album, this ) { SystemPosition = 0, Position = i++ };
        }
      }
    }
  }
}
