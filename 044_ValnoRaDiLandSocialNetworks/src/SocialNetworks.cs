/*
 * Lets a user sign in to OneDrive, Google Photos, Dropbox or Google Drive through a browser OAuth
 * flow, then browse their pictures as a tree of albums and photos. Each SocialNetwork subclass
 * builds a login address and reads the code or token from the address the browser lands on. It
 * then answers GetAlbums by calling the service's REST endpoints. OneDrive, Dropbox and Google
 * Drive albums keep a back-reference to their network and fetch their contents the first time
 * LoadChildren is called, while Google Photos reads every album and media item in one GetAlbums
 * call. Login must succeed before albums are requested, because every listing call and every
 * prepared download carries the token stored there.
 */
using System;
using System.Net;
using System.Windows.Media;
using System.Collections.Generic;
using ValnoRa.Base.Web;
using System.IO;
using System.Web;
using System.Text;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.SocialNetworks {
  /// <summary>
  /// Common surface callers use after login: GetAlbums returns the top-level albums and Logout
  /// forgets the token. Login and GetLoginUri are not part of it; each subclass declares its own
  /// with its own signature.
  /// </summary>
  public abstract class SocialNetwork {
    public abstract ICollection<SocialNetworkAlbum> GetAlbums();

    public abstract void Logout();
  }

  /// <summary>
  /// Uses the authorization-code flow against Microsoft Graph: the code from the redirect is
  /// exchanged for a token in Login, and that token is kept on the shared api object for every
  /// later listing call.
  /// </summary>
  public class OneDriveSocialNetwork : SocialNetwork {
    private const string appID = "YOUR_ONEDRIVE_APP_ID";
    private const string appSecret = "YOUR_ONEDRIVE_APP_SECRET";
    private const string scope = "Files.Read";
    private const string urlAToken = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
    private const string urlOAuth = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
    private const string urlRedirect = "https://server3.vendor.example/social/"; // NOTE: URL redirect has to be same here as the URL in the AppID configuration
    private const string urlREST = "https://graph.microsoft.com/v1.0";
    /// <summary>
    /// Shared by every Graph call of this instance; Login sets its AccessToken and Logout clears
    /// it.
    /// </summary>
    private JsonRestApi api = new JsonRestApi(new Uri(urlREST));

    public OneDriveSocialNetwork() {
      api.UseAuthorizationHeader = true;
    }

    /// <summary>
    /// The query carries response_mode=query so the code comes back in the query string, which is
    /// where Login and IsAccessDenied read it. The values are inserted without URL encoding, and
    /// the redirect address must equal the one Login sends in the token exchange.
    /// </summary>
    public static Uri GetLoginUri() {
      return new Uri(
        String.Format(
          "{0}?client_id={1}&response_type=code&redirect_uri={2}&response_mode=query&scope={3}"
          , urlOAuth
          , appID
          , urlRedirect
          , scope
        )
      );
    }

    public static Uri GetSuccessUri() {
      return new Uri(urlRedirect);
    }

    /// <summary>
    /// Starts from the drive root. If the root holds photos directly, the unnamed root album itself
    /// is returned as the only album; otherwise its folders are returned. For example, a root with
    /// no photos and three folders yields those three albums, whose own contents are not loaded
    /// yet.
    /// </summary>
    public override ICollection<SocialNetworkAlbum> GetAlbums() {
      var onedrive = new OneDriveSocialNetworkAlbum(this, string.Empty, "root");
      onedrive.LoadChildren();
      return onedrive.Photos.Count > 0 ? new[] { onedrive } : onedrive.ChildAlbums.ToList();
    }

    /// <summary>
    /// Returns true only when the address is the redirect target and its query has a non-empty
    /// error value. Any other address, such as the sign-in pages the browser passes through, gives
    /// false.
    /// </summary>
    public bool IsAccessDenied(Uri resultUri) {
      if (resultUri.AbsoluteUri.Contains(urlRedirect)) {
        var resultValues = HttpUtility.ParseQueryString(resultUri.Query);
        if (resultValues["error"] != null && !string.IsNullOrEmpty(resultValues["error"])) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// One Graph request lists the item's children with thumbnails expanded. Items with both a file
    /// and an image facet become photos, folders become child albums that are not loaded yet, and
    /// every other item is skipped.
    /// </summary>
    public void LoadAlbumChildren(SocialNetworkAlbum parent, string albumId) {
      var albumIdStr = string.Format("/me/drive/items/{0}/children?$expand=thumbnails", albumId);
      // The drive root is addressed by its own path rather than through the items/{id} form.
      if(albumId == "root") albumIdStr = "/me/drive/root/children?$expand=thumbnails";
      var items = api.Get(albumIdStr);
      for(int i=0;i<items.Dictionary["value"].Array.Length;i++) {
        var item = items.Dictionary["value"].Array[i];
        var isFolder = item.Dictionary.ContainsKey("folder");
        var isFile = item.Dictionary.ContainsKey("file");
        var isPicture = item.Dictionary.ContainsKey("image");
        var id = item.Dictionary["id"].String;
        var name = item.Dictionary["name"].String;
        // Comparing isPicture with false is the same as testing isPicture, so a photo needs both
        // the file and the image facet.
        if(isFile && isPicture != false) {
          var width = (int)item.Dictionary["image"].Dictionary["width"].Integer;
          var height = (int)item.Dictionary["image"].Dictionary["height"].Integer;
          var url = item.Dictionary["@microsoft.graph.downloadUrl"].String;
          var itemPhoto = new UriBasedSocialNetworkPhoto(name, width, height);
          // The direct download address is registered under the image's own width, so a width
          // lookup at full size finds the original.
          itemPhoto.AddPhotoUri(new Uri(url), width);
          // Thumbnail parsing is wrapped so that a thumbnail set missing width, height or url does
          // not drop the photo; the photo is still added with at least its full-size address.
          try {
            if(item.Dictionary.ContainsKey("thumbnails") && item.Dictionary["thumbnails"].Array.Length > 0) {
              // Only the first thumbnail set is used. Each of its entries except "id" is added
              // under that entry's width.
              var thumbnails = item.Dictionary["thumbnails"].Array.FirstOrDefault();
              foreach(var thumvalue in thumbnails.Dictionary) {
                if (thumvalue.Key != "id") {
                  var thumbwidth = (int)thumvalue.Value.Dictionary["width"].Integer;
                  var thumbheight = (int)thumvalue.Value.Dictionary["height"].Integer;
                  var thumburl = thumvalue.Value.Dictionary["url"].String;
                  itemPhoto.AddPhotoUri(new Uri(thumburl), thumbwidth);
                }
              }
            }
          } catch {}
          parent.Photos.Add(itemPhoto);
        }
        else if(isFolder) {
          // Folder albums are keyed by the Graph item id, and their contents are fetched only when
          // LoadChildren is called on them.
          var itemAlbum = new OneDriveSocialNetworkAlbum(this, name, id);
          parent.ChildAlbums.Add(itemAlbum);
        }
      }
    }

    /// <summary>
    /// Returns false without any network call when the redirect query has no code. Otherwise it
    /// posts the code with the app credentials to the token endpoint and succeeds only if the reply
    /// contains access_token, which is then stored for later Graph calls. The scope and redirect
    /// values must match those in GetLoginUri.
    /// </summary>
    public bool Login(Uri loginResultUri) {
      var resultValues = HttpUtility.ParseQueryString(loginResultUri.Query);
      if (resultValues["code"] == null) {
        return false;
      }
      var code = resultValues["code"];
      JsonObject respons = null;
      var values = new Dictionary<string, string>();
      values.Add("client_id", appID);
      values.Add("client_secret", appSecret);
      values.Add("scope", scope);
      values.Add("redirect_uri", urlRedirect);
      values.Add("code", code);
      values.Add("grant_type", "authorization_code");
      // A separate client is based on the token endpoint and posts to an empty relative path, so
      // the shared api keeps Graph as its base.
      var tokenApi = new JsonRestApi(new Uri(urlAToken));
      respons = tokenApi.Post("", values);
      if (!respons.Dictionary.ContainsKey("access_token")) {
        return false;
      }
      api.AccessToken = respons.Dictionary["access_token"].String;
      return true;
    }

    public override void Logout() {
      // Clears only the stored token. Albums and photos already built keep their contents, but
      // later LoadChildren calls go out without a token.
      api.AccessToken = string.Empty;
    }
  }

  /// <summary>
  /// Plain tree node holding photos and child albums. Subclasses fill both lazily by overriding
  /// DoLoadChildren.
  /// </summary>
  public class SocialNetworkAlbum {
    /// <summary>
    /// Ensures DoLoadChildren completes at most once per album.
    /// </summary>
    private bool areChildrenLoaded = false;

    public SocialNetworkAlbum(string name, string description = null, ImageSource image = null) {
      Name = name;
      Description = description;
      Image = image;
      Photos = new List<SocialNetworkPhoto>();
      ChildAlbums = new List<SocialNetworkAlbum>();
    }

    public ICollection<SocialNetworkAlbum> ChildAlbums {
      get;
      private set;
    }

    public string Description {
      get;
      set;
    }

    public ImageSource Image {
      get;
      set;
    }

    public string Name {
      get;
      set;
    }

    public ICollection<SocialNetworkPhoto> Photos {
      get;
      private set;
    }

    /// <summary>
    /// The flag is set only after DoLoadChildren returns, so if loading throws, a later call runs
    /// it again on top of whatever it had already added.
    /// </summary>
    public void LoadChildren() {
      if (!areChildrenLoaded) {
        DoLoadChildren();
        areChildrenLoaded = true;
      }
    }

    /// <summary>
    /// Does nothing in the base class, so plain albums such as those built for Google Photos count
    /// as complete when constructed.
    /// </summary>
    protected virtual void DoLoadChildren() {
    }
  }

  /// <summary>
  /// Remembers its network and its Graph item id, and hands loading to the network's
  /// LoadAlbumChildren.
  /// </summary>
  public class OneDriveSocialNetworkAlbum : SocialNetworkAlbum {
    OneDriveSocialNetwork parent;

    private string albumId;

    public OneDriveSocialNetworkAlbum(OneDriveSocialNetwork parent, string name, string albumId)
      : base(name) {

      this.parent = parent;
      this.albumId = albumId;
    }

    protected override void DoLoadChildren() {
      parent.LoadAlbumChildren(this, albumId);
    }
  }

  /// <summary>
  /// Reads everything in GetAlbums: first every album with its JPEG and PNG items, then every media
  /// item in the library, placing those not already seen in an extra "Media" album.
  /// </summary>
  public class GooglePhotosSocialNetwork : SocialNetwork {
    private const string appID = "YOUR_GOOGLE_CLIENT_ID";
    private const string appSecret = "YOUR_GOOGLE_CLIENT_SECRET";
    private const string urlAToken = "https://accounts.google.com/o/oauth2/token";
    private const string urlOAuth = "https://accounts.google.com/o/oauth2/auth";
    private const string urlRedirect = "https://www.vendor.example/social/";
    private const string urlREST = "https://photoslibrary.googleapis.com/v1";
    private readonly JsonRestApi api = new JsonRestApi(new Uri(urlREST));

    public GooglePhotosSocialNetwork() : base() {}

    public static Uri GetLoginUri() {
      return new Uri(String.Format("{0}?client_id={1}&redirect_uri={2}&scope=https://www.googleapis.com/auth/photoslibrary.readonly&response_type=code", urlOAuth, appID, urlRedirect));
    }

    public static Uri GetSuccessUri() {
      return new Uri(urlRedirect);
    }

    public override ICollection<SocialNetworkAlbum> GetAlbums() {
      // Serves only as a container; its ChildAlbums list is what GetAlbums returns.
      var albumsRoot = new SocialNetworkAlbum("");
      // Holds the ids of media items already placed in an album, so the second pass can skip them.
      var albumIds = new List<string>();

      // Get All Albums
      {
        // untilledShadeCount numbers albums that have no title, giving "Untitled album 1", then
        // "Untitled album 2", and so on across all pages.
        var untilledShadeCount = 1;
        string pageToken = null;
        // Pages through the album list 50 at a time until no nextPageToken is returned. A page
        // without an "albums" key ends the loop early.
        do {
          var parameters = new Dictionary<string, string>();
          parameters.Add("pageSize", 50.ToString());
          if (pageToken != null) {
            parameters.Add("pageToken", pageToken);
          }
          var responseAlbums = api.Get("/albums", parameters);
          if (!responseAlbums.Dictionary.ContainsKey("albums")) {
            break;
          }
          var itemAlbums = responseAlbums.Dictionary["albums"].Array;
          pageToken = responseAlbums.Dictionary.ContainsKey("nextPageToken") ? responseAlbums.Dictionary["nextPageToken"].String : null;
          foreach (var itemAlbum in itemAlbums) {
            var itemAlbumTitle = itemAlbum.Dictionary.ContainsKey("title") ? itemAlbum.Dictionary["title"].String : "Untitled album " + (untilledShadeCount++);
            var itemAlbumId = itemAlbum.Dictionary["id"].String;
            var albumInner = new SocialNetworkAlbum(itemAlbumTitle);
            albumsRoot.ChildAlbums.Add(albumInner);
            string nextPageToken = null;
            do {
              // The search body is built by string formatting, with the album id and page token
              // inserted as they are. The first page sends pageSize "100" and the albumId; later
              // pages also add the pageToken.
              var json = string.Format(
                "{{ \"pageSize\": \"{0}\", \"albumId\": \"{1}\"{2} }}",
                100.ToString(),
                itemAlbumId,
                nextPageToken == null ? string.Empty : ", \"pageToken\": \"" + nextPageToken + "\" "
              );
              var respone = api.PostJson("/mediaItems:search", json);
              if (!respone.Dictionary.ContainsKey("mediaItems")) {
                break;
              }
              nextPageToken = respone.Dictionary.ContainsKey("nextPageToken") ? respone.Dictionary["nextPageToken"].String : null;
              var items = respone.Dictionary["mediaItems"].Array;
              foreach (var item in items) {
                var itemGetType = item.Dictionary["mimeType"].String;
                // The "image/jp" prefix covers image/jpeg. Only that and image/png are kept, so
                // videos and other image types are skipped.
                if (itemGetType.StartsWith("image/jp") || itemGetType.Equals("image/png")) {
                  var itemId = item.Dictionary["id"].String;
                  var itemFilename = item.Dictionary["filename"].String;
                  var itemWidth = (int)item.Dictionary["mediaMetadata"].Dictionary["width"].Integer;
                  var itemHeight = (int)item.Dictionary["mediaMetadata"].Dictionary["height"].Integer;
                  var itemPhoto = new UriBasedSocialNetworkPhoto(itemFilename, itemWidth, itemHeight);
                  albumInner.Photos.Add(itemPhoto);
                  var itemUrl = item.Dictionary["baseUrl"].String;
                  // The bare baseUrl is registered under width 1 and a sized variant under the
                  // full width. For example, a 4000x3000 item gets baseUrl plus "=w4000-h3000"
                  // under key 4000.
                  itemPhoto.AddPhotoUri(new Uri(itemUrl), 1);
                  itemPhoto.AddPhotoUri(new Uri(itemUrl + "=w" + itemWidth + "-h" + itemHeight), itemWidth);
                  // An item found in two albums appears in both, because only the second pass
                  // checks this list.
                  albumIds.Add(itemId);
                }
              }
            } while (nextPageToken != null);
          }
        } while (pageToken != null);
      }

      // Get All Photos
      var allShareMedia = new SocialNetworkAlbum("Media");
      {
        // Lists the whole library 100 items per page. JPEG and PNG items not already placed go
        // into the "Media" album, which is added only if it ends up with at least one photo.
        string pageToken = null;
        do {
          var parameters = new Dictionary<string, string>();
          parameters.Add("pageSize", 100.ToString());
          if (pageToken != null) {
            parameters.Add("pageToken", pageToken);
          }
          var response = api.Get("/mediaItems", parameters);
          if (!response.Dictionary.ContainsKey("mediaItems")) {
            break;
          }
          var items = response.Dictionary["mediaItems"].Array;
          pageToken = response.Dictionary.ContainsKey("nextPageToken") ? response.Dictionary["nextPageToken"].String : null;
          foreach (var item in items) {
            var itemGetType = item.Dictionary["mimeType"].String;
            if (itemGetType.StartsWith("image/jp") || itemGetType.Equals("image/png")) {
              var itemId = item.Dictionary["id"].String;
              if (!albumIds.Contains(itemId)) {
                var itemFilename = item.Dictionary["filename"].String;
                var itemWidth = (int)item.Dictionary["mediaMetadata"].Dictionary["width"].Integer;
                var itemHeight = (int)item.Dictionary["mediaMetadata"].Dictionary["height"].Integer;
                var itemDateString = item.Dictionary["mediaMetadata"].Dictionary["creationTime"].String;
                var itemPhoto = new UriBasedSocialNetworkPhoto(itemFilename, itemWidth, itemHeight);
                DateTime itemDate;
                // Parsed with the invariant culture and treated as UTC when no offset is given. If
                // parsing fails, CreationTime stays null; photos from the album pass never get
                // one.
                if (DateTime.TryParse(itemDateString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out itemDate)) {
                  itemPhoto.CreationTime = itemDate;
                }
                allShareMedia.Photos.Add(itemPhoto);
                var itemUrl = item.Dictionary["baseUrl"].String;
                itemPhoto.AddPhotoUri(new Uri(itemUrl), 1);
                itemPhoto.AddPhotoUri(new Uri(itemUrl + "=w" + itemWidth + "-h" + itemHeight), itemWidth);
                // Recording the id here also prevents an item repeated on a later page from being
                // added twice.
                albumIds.Add(itemId);
              }
            }
          }
        } while (pageToken != null);
        if(allShareMedia.Photos.Count > 0) {
          albumsRoot.ChildAlbums.Add(allShareMedia);
        }
      }
      return albumsRoot.ChildAlbums;
    }

    /// <summary>
    /// Same code-for-token exchange as the OneDrive login, except that no scope is sent. The token
    /// is stored on the shared api for the album and media calls.
    /// </summary>
    public bool Login(Uri loginResultUri) {
      var resultValues = HttpUtility.ParseQueryString(loginResultUri.Query);
      if (resultValues["code"] == null) {
        return false;
      }
      var code = resultValues["code"];
      JsonObject respons = null;
      var values = new Dictionary<string, string>();
      values.Add("client_id", appID);
      values.Add("client_secret", appSecret);
      values.Add("redirect_uri", urlRedirect);
      values.Add("code", code);
      values.Add("grant_type", "authorization_code");
      var tokenApi = new JsonRestApi(new Uri(urlAToken));
      respons = tokenApi.Post("", values);
      if (!respons.Dictionary.ContainsKey("access_token")) {
        return false;
      }
      api.AccessToken = respons.Dictionary["access_token"].String;
      return true;
    }

    public override void Logout() {
      api.AccessToken = string.Empty;
    }
  }

  /// <summary>
  /// Uses the implicit flow, where the token arrives in the redirect fragment. Calls are made with
  /// HttpWebRequest directly, and the token is kept in a field.
  /// </summary>
  public class DropboxSocialNetwork : SocialNetwork {
    private const string appID = "YOUR_DROPBOX_APP_KEY";
    private const string urlAuthorize = "https://www.dropbox.com/1/oauth2/authorize";
    private const string urlRedirect = "https://google.com"; // NOTE: URL redirect has to be same here as the URL in the AppID configuration
    /// <summary>
    /// Passed explicitly to every list and download request this instance builds.
    /// </summary>
    private string access_token = string.Empty;

    public DropboxSocialNetwork() {}

    public static Uri GetSuccessUri() {
      return new Uri(urlRedirect);
    }

    /// <summary>
    /// An empty path means the Dropbox root in list_folder. The same rule as OneDrive applies: the
    /// root itself is returned if it holds photos, otherwise its folders.
    /// </summary>
    public override ICollection<SocialNetworkAlbum> GetAlbums() {
      var dropbox = new DropboxSocialNetworkAlbum(this, string.Empty, string.Empty);
      dropbox.LoadChildren();
      return dropbox.Photos.Count > 0 ? new[] { dropbox } : dropbox.ChildAlbums.ToList();
    }

    /// <summary>
    /// response_type=token makes the service put the access token in the redirect fragment, which
    /// Login parses.
    /// </summary>
    public Uri GetLoginUri() {
      return new Uri(String.Format("https://www.dropbox.com/oauth2/authorize?client_id={0}&response_type=token&redirect_uri={1}", appID, urlRedirect));
    }

    /// <summary>
    /// Posts the path to list_folder and reads its entries. Folders become child albums and image
    /// files become stream-based photos; entries of any other tag are ignored.
    /// </summary>
    public void LoadAlbumChildren(SocialNetworkAlbum parent, string relPath) {
      var response = Call("https://api.dropboxapi.com/2/files/list_folder", access_token, "{\"path\":\"" + relPath + "\"}");
      var jo = JsonObject.CreateFromString(response);
      if (jo.IsDictionary && jo.Dictionary.ContainsKey("entries")) {
        for (int i = 0; i < jo.Dictionary["entries"].Array.Length; i++) {
          var item = jo.Dictionary["entries"].Array[i];
          var itemTag = item.Dictionary[".tag"].String;
          if (itemTag == "folder") {
            var itemPath = item.Dictionary["path_lower"].String;
            // The album name is the last segment of the lower-case path, so "/trips/rome" becomes
            // "rome"; an empty path gives an empty name.
            var itemAlbum = new DropboxSocialNetworkAlbum(this, string.IsNullOrWhiteSpace(itemPath) ? string.Empty : new DirectoryInfo(itemPath).Name, itemPath);
            parent.ChildAlbums.Add(itemAlbum);
            continue;
          }
          if (itemTag == "file") {
            var itemName = item.Dictionary["name"].String;
            var itemPath = item.Dictionary["path_lower"].String;
            var ext = Path.GetExtension(itemPath).ToLower();
            // Images are recognised by file extension only, compared in lower case.
            if (ext == ".jpeg" || ext == ".jpg" || ext == ".png" || ext == ".tiff") {
              var itemNameWithoutExtension = Path.GetFileNameWithoutExtension(itemName);
              // Width and height are 0 because the folder listing does not report image
              // dimensions.
              var itemPhoto = new StreamBasedSocialNetworkPhoto(itemNameWithoutExtension, 0, 0);
              // Four requests are prepared but not sent: thumbnails under 128, 640 and 1024, and
              // the full download under -1, the key DownloadOriginalFile reads.
              itemPhoto.AddPhotoStream(Call2("https://content.dropboxapi.com/2/files/get_thumbnail", access_token, "{\"path\":\"" + itemPath + "\", \"format\":\"jpeg\",\"size\":\"w128h128\"}"), 128);
              itemPhoto.AddPhotoStream(Call2("https://content.dropboxapi.com/2/files/get_thumbnail", access_token, "{\"path\":\"" + itemPath + "\", \"format\":\"jpeg\",\"size\":\"w640h480\"}"), 640);
              itemPhoto.AddPhotoStream(Call2("https://content.dropboxapi.com/2/files/get_thumbnail", access_token, "{\"path\":\"" + itemPath + "\", \"format\":\"jpeg\",\"size\":\"w1024h768\"}"), 1024);
              itemPhoto.AddPhotoStream(Call2("https://content.dropboxapi.com/2/files/download", access_token, "{\"path\":\"" + itemPath + "\"}"), -1);
              parent.Photos.Add(itemPhoto);
              continue;
            }
          }
        }
      }
    }

    /// <summary>
    /// The fragment is parsed after stripping '#'. If it has no access_token, the field becomes
    /// null and false is returned, which also replaces any earlier token.
    /// </summary>
    public bool Login(Uri loginResultUri) {
      var resultValues = HttpUtility.ParseQueryString(loginResultUri.Fragment.TrimStart('#'));
      access_token = resultValues["access_token"];
      return access_token != null;
    }

    public override void Logout() {
      access_token = string.Empty;
    }

    /// <summary>
    /// Sends a synchronous POST with the JSON body and bearer header and returns the reply text.
    /// GetResponse throws a WebException for error status codes, so failures surface as exceptions
    /// rather than as text.
    /// </summary>
    private string Call(string endpoint, string access_token, string json) {
      var request = (HttpWebRequest)WebRequest.Create(endpoint);
      request.ContentType = "application/json";
      request.Headers.Add("Authorization", "Bearer " + access_token);
      request.Method = "POST";
      Stream requestStream = request.GetRequestStream();
      var jsonBytes = Encoding.UTF8.GetBytes(json);
      requestStream.Write(jsonBytes, 0, jsonBytes.Length);
      requestStream.Close();

      var response = (HttpWebResponse)request.GetResponse();
      Stream dataStream = response.GetResponseStream();
      StreamReader reader = new StreamReader(dataStream);
      return reader.ReadToEnd();
    }

    /// <summary>
    /// Only builds the request: the argument travels in the Dropbox-API-Arg header with no body,
    /// and sending is left to the photo when an image is needed.
    /// </summary>
    private HttpWebRequest Call2(string endpoint, string access_token, string json) {
      var request = (HttpWebRequest)WebRequest.Create(endpoint);
      request.Headers.Add("Authorization", "Bearer " + access_token);
      request.Headers.Add("Dropbox-API-Arg", json);
      request.Method = "POST";
      return request;
    }
  }

  /// <summary>
  /// Holds the lower-case Dropbox path of its folder, and hands loading to the network's
  /// LoadAlbumChildren.
  /// </summary>
  public class DropboxSocialNetworkAlbum : SocialNetworkAlbum {
    DropboxSocialNetwork parent;

    private string relPath;

    public DropboxSocialNetworkAlbum(DropboxSocialNetwork parent, string name, string relPath)
      : base(name) {

      this.parent = parent;
      this.relPath = relPath;
    }

    protected override void DoLoadChildren() {
      parent.LoadAlbumChildren(this, relPath);
    }
  }

  /// <summary>
  /// Authorization-code flow like Google Photos but with read-only Drive scope. Folders are
  /// addressed by id, and photos get prepared download requests built with the current token.
  /// </summary>
  public class GoogleDriveSocialNetwork : SocialNetwork {
    private const string appID = "YOUR_GOOGLE_CLIENT_ID";
    private const string appSecret = "YOUR_GOOGLE_CLIENT_SECRET";
    private const string urlAToken = "https://accounts.google.com/o/oauth2/token";
    private const string urlOAuth = "https://accounts.google.com/o/oauth2/auth";
    private const string urlRedirect = "https://www.vendor.example/social/";
    private const string urlREST = "https://www.googleapis.com/drive/v3";
    private readonly JsonRestApi api = new JsonRestApi(new Uri(urlREST));

    public GoogleDriveSocialNetwork() : base() {}

    public static Uri GetLoginUri() {
      return new Uri(String.Format("{0}?client_id={1}&redirect_uri={2}&scope=https://www.googleapis.com/auth/drive.readonly&response_type=code", urlOAuth, appID, urlRedirect));
    }

    public static Uri GetSuccessUri() {
      return new Uri(urlRedirect);
    }

    public override ICollection<SocialNetworkAlbum> GetAlbums() {
      // The Drive root folder is addressed by the id "root".
      var GoogleDrive = new GoogleDriveSocialNetworkAlbum(this, string.Empty, "root", "root");
      GoogleDrive.LoadChildren();
      return GoogleDrive.Photos.Count > 0 ? new[] { GoogleDrive } : GoogleDrive.ChildAlbums.ToList();
    }

    /// <summary>
    /// One request asks for up to 999 files whose parents include the folder, returning only the
    /// listed fields.
    /// </summary>
    public void LoadAlbumChildren(SocialNetworkAlbum parent, string relPath, string folderId) {
      var parameters = new Dictionary<string, string>();
      parameters.Add("pageSize", "999");
      // The folder id is placed inside single quotes in the Drive query expression.
      parameters.Add("q", String.Format("'{0}' in parents", folderId));
      parameters.Add("fields", "files(mimeType,id,name,imageMediaMetadata,originalFilename,webContentLink,thumbnailLink)");
      var response = api.Get("/files", parameters);
      for (int i = 0; i < response.Dictionary["files"].Array.Length; i++) {
        var item = response.Dictionary["files"].Array[i];
        if (item.IsDictionary) {
          var itemId = item.Dictionary["id"].String;
          var itemMimeType = item.Dictionary["mimeType"].String;
          // A mime type containing "folder" marks a folder. Other items become photos only when
          // they carry imageMediaMetadata, so non-image files are skipped.
          if (itemMimeType.Contains("folder")) {
            var itemName = item.Dictionary["name"].String;
            var album = new GoogleDriveSocialNetworkAlbum(this, itemName, "", itemId);
            parent.ChildAlbums.Add(album);
          }
          else if (item.Dictionary.ContainsKey("imageMediaMetadata")) {
            var itemWidth = (int)item.Dictionary["imageMediaMetadata"].Dictionary["width"].Integer;
            var itemHeight = (int)item.Dictionary["imageMediaMetadata"].Dictionary["height"].Integer;
            // Uses originalFilename when it is present and non-empty, otherwise the Drive name.
            var itemName = (item.Dictionary.ContainsKey("originalFilename") && !String.IsNullOrEmpty(item.Dictionary["originalFilename"].String))
              ? item.Dictionary["originalFilename"].String
              : item.Dictionary["name"].String;
            // The alt=media form of the file address returns the file content itself.
            var itemContentUrl = new Uri(string.Format("{0}/files/{1}?alt=media", urlREST, itemId));
            var itemPhoto = new StreamBasedSocialNetworkPhoto(itemName, itemWidth, itemHeight);
            if(item.Dictionary.ContainsKey("thumbnailLink")) {
              var thumbnailLink = new Uri(item.Dictionary["thumbnailLink"].String);
              // The thumbnail goes under key 0 and is added first, so GetThumbnailHttpWebRequest
              // picks it when it exists.
              itemPhoto.AddPhotoStream(GetFileContent(thumbnailLink), 0);
            }
            // A separate request is built for each key. For a 3000x2000 image the keys are 0
            // (thumbnail), 3000 and -1.
            itemPhoto.AddPhotoStream(GetFileContent(itemContentUrl), Math.Max(itemWidth, itemHeight));
            itemPhoto.AddPhotoStream(GetFileContent(itemContentUrl), -1);
            parent.Photos.Add(itemPhoto);
          }
        }
      }
    }

    /// <summary>
    /// Returns false without a network call when no code is present. Otherwise it exchanges the
    /// code for a token and stores it on the shared api, failing if the reply has no access_token.
    /// </summary>
    public bool Login(Uri loginResultUri) {
      var resultValues = HttpUtility.ParseQueryString(loginResultUri.Query);
      if (resultValues["code"] == null) {
        return false;
      }
      var code = resultValues["code"];
      JsonObject respons = null;
      var values = new Dictionary<string, string>();
      values.Add("client_id", appID);
      values.Add("client_secret", appSecret);
      values.Add("redirect_uri", urlRedirect);
      values.Add("code", code);
      values.Add("grant_type", "authorization_code");
      var tokenApi = new JsonRestApi(new Uri(urlAToken));
      respons = tokenApi.Post("", values);
      if (!respons.Dictionary.ContainsKey("access_token")) {
        return false;
      }
      api.AccessToken = respons.Dictionary["access_token"].String;
      return true;
    }

    public override void Logout() {
      api.AccessToken = string.Empty;
    }

    /// <summary>
    /// The token is copied into the header when the request is built, so a later Logout does not
    /// affect requests already prepared.
    /// </summary>
    private HttpWebRequest GetFileContent(Uri url) {
      var request = (HttpWebRequest)WebRequest.Create(url);
      request.Headers.Add("Authorization", "Bearer " + api.AccessToken);
      return request;
    }
  }

  /// <summary>
  /// Keeps its network, a relPath and the Drive folder id that LoadAlbumChildren queries by.
  /// </summary>
  public class GoogleDriveSocialNetworkAlbum : SocialNetworkAlbum {
    GoogleDriveSocialNetwork parent;

    private string folderId;
    private string relPath;

    public GoogleDriveSocialNetworkAlbum(GoogleDriveSocialNetwork parent, string name, string relPath, string folderId)
      : base(name) {

      this.parent = parent;
      this.relPath = relPath;
      this.folderId = folderId;
    }

    protected override void DoLoadChildren() {
      parent.LoadAlbumChildren(this, relPath, folderId);
    }
  }

  /// <summary>
  /// Base for photos. Width lookups return either addresses or prepared requests depending on the
  /// subclass. The request getters default to null, so subclasses that work with addresses need not
  /// override them.
  /// </summary>
  public abstract class SocialNetworkPhoto {
    public SocialNetworkPhoto(string name, int width, int height) {
      Name = name;
      Width = width;
      Height = height;
    }

    public DateTime? CreationTime {
      get;
      set;
    }

    public int Height {
      get;
      set;
    }

    public string Name {
      get;
      set;
    }

    public int Width {
      get;
      set;
    }

    public abstract void DownloadOriginalFile(string path);

    public virtual HttpWebRequest GetHttpWebRequestByWidth(int minWidth) {
      return null;
    }

    public abstract string GetIdByWidth(int minWidth);

    public abstract string GetOriginalFileId();

    public abstract Uri GetOriginalUri();

    public virtual HttpWebRequest GetThumbnailHttpWebRequest() {
      return null;
    }

    public abstract Uri GetThumbnailUri();

    public abstract Uri GetUriByWidth(int minWidth);
  }

  /// <summary>
  /// Holds prepared requests keyed by width, where -1 means the original file and other keys are
  /// size thresholds. The requests are sent only when an image is actually downloaded.
  /// </summary>
  public class StreamBasedSocialNetworkPhoto : SocialNetworkPhoto {
    /// <summary>
    /// Generated anew for each instance, so ids built from it differ every time the albums are
    /// reloaded.
    /// </summary>
    readonly Guid id = Guid.NewGuid();

    readonly IDictionary<int, HttpWebRequest> images = new Dictionary<int, HttpWebRequest>();

    public StreamBasedSocialNetworkPhoto(string name, int width, int height)
      : base(name, width, height) {
    }

    /// <summary>
    /// The first request registered for a width is kept and later ones with the same key are
    /// ignored.
    /// </summary>
    public void AddPhotoStream(HttpWebRequest downloadAction, int minWidth) {
      if (!images.Keys.Contains(minWidth)) {
        images.Add(minWidth, downloadAction);
      }
    }

    /// <summary>
    /// Does nothing if the target file already exists. Otherwise it sends the -1 request and writes
    /// the body only on status 200. A photo without a -1 entry throws KeyNotFoundException from the
    /// indexer.
    /// </summary>
    public override void DownloadOriginalFile(string path) {
      if (File.Exists(path)) {
        return;
      }
      var request = images[-1];
      var response = (HttpWebResponse)request.GetResponse();
      if (response.StatusCode == HttpStatusCode.OK) {
        using (var dataStream = response.GetResponseStream()) {
          using (var ms = new MemoryStream()) {
            dataStream.CopyTo(ms);
            var imageBytes = ms.ToArray();
            File.WriteAllBytes(path, imageBytes);
          }
        }
      }
    }

    /// <summary>
    /// Returns the first entry in enumeration order whose key is strictly greater than minWidth, so
    /// -1 never matches. With the Dropbox keys 128, 640, 1024 and -1 enumerated in the order added,
    /// a request for 600 gets the 640 entry, and a request for 1024 or more gets null.
    /// </summary>
    public override HttpWebRequest GetHttpWebRequestByWidth(int minWidth) {
      foreach(var item in images) {
        if(item.Key > minWidth) {
          return item.Value;
        }
      }
      return null;
    }

    public override string GetIdByWidth(int minWidth) {
      // Picks the largest non-negative key not above minWidth, or 0 if none, and appends it to the
      // id. With keys 128, 640, 1024 and -1, minWidth 700 gives 640; minWidth 100 gives 0.
      var key = images.Select(x => x.Key).Where(x => x >= 0 && x <= minWidth).OrderByDescending(x => x).FirstOrDefault();
      return id.ToString() + key.ToString();
    }

    public override string GetOriginalFileId() {
      return id.ToString();
    }

    /// <summary>
    /// No addresses are kept for stream-based photos, so this and the other Uri getters return null
    /// and callers use the request methods instead.
    /// </summary>
    public override Uri GetOriginalUri() {
      return null;
    }

    public override HttpWebRequest GetThumbnailHttpWebRequest() {
      // Returns the first entry in enumeration order. Enumerable.First throws
      // InvalidOperationException when no request has been added.
      return images.First().Value;
    }

    public override Uri GetThumbnailUri() {
      return null;
    }

    public override Uri GetUriByWidth(int minWidth) {
      return null;
    }

    /// <summary>
    /// Lists the name and size, followed by each registered width key on its own line.
    /// </summary>
    public override string ToString() {
      var sb = new StringBuilder();
      sb.AppendFormat("{0} ({1}x{2})", Name, Width, Height);
      foreach (var item in images.Keys) {
        sb.AppendFormat("\n[{0}]", item);
      }
      return sb.ToString();
    }
  }
}
