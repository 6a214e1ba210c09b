/*
 * Imports the Catalog.xml product catalog into the domain inside a single UnitOfWork. First it
 * builds or updates a tree of presentation categories under the default root, recursively. Then it
 * creates or updates one PrintProduct per valid Product element, binding each to an Ixrevex
 * channel of fixed size. Ixrevex products absent from the file are deleted, and the categories are
 * pruned and paged before one commit. The whole import is passed to
 * ObjectHashRegistry.ExecuteAndHash together with a hash of the file's hash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixrevex
{
  internal class UpdateIxrevexProductsJob : Job
  {
    #region Fields

    /// <summary>
    /// When true, the trigger hash is replaced by the hash of a fresh Guid, so the value differs on
    /// every run.
    /// </summary>
    private readonly bool forceRegeneration;
    /// <summary>
    /// Catalog.xml in the given directory; its parent also holds the Images folder used for product
    /// and category icons.
    /// </summary>
    private readonly FileInfoEx productsFile;

    #endregion

    #region Constructors and destructors

    public UpdateIxrevexProductsJob(DirectoryInfoEx directory, bool forceRegeneration)
    {
      Logger = LogManager.GetLogger(this);
      productsFile = directory.GetChildFile("Catalog.xml");
      this.forceRegeneration = forceRegeneration;
    }

    #endregion

    #region Public methods and operators

    public override bool CancellationSupported
    {
      get { return true; }
    }

    public override bool ProgressSupported
    {
      get { return true; }
    }
    /// <summary>
    /// The job can run only while the catalog file exists.
    /// </summary>
    public override bool CanExecute()
    {
      return productsFile.Exists;
    }

    #endregion

    #region Methods

    protected override void OnExecute()
    {
      try
      {
        using (var uow = new UnitOfWork())
        {
          // Only the first IxrevexOutputProfile is used; without one nothing is imported.
          var outputProfile = new XPCollection<IxrevexOutputProfile>(uow).FirstOrDefault();
          if (outputProfile == null)
          {
            Logger.Info("Nessun profilo IxrevexOutputProfile => esce");
            return;
          }

          var settings = Settings.GetSettings(uow);

          var hashString = productsFile.Hash();
          var importTriggerHash = StringUtils.Hash(hashString);

          // Forcing discards the file-based hash in favour of a random one.
          if (forceRegeneration)
            importTriggerHash = StringUtils.Hash(Guid.NewGuid().ToString());

          ObjectHashRegistry.ExecuteAndHash("IxrevexProductsFile", importTriggerHash, () =>
            {
              var dir = productsFile.Parent;
              var document = System.Xml.Linq.XElement.Load(productsFile.FullName);

              #region Categorie

              // Maps each file id_category to its category; it must be filled before the product
              // loop, which looks up every product's parent element here.
              var categoriesById = new Dictionary<string, PresentationCategory>();
              CreateAndSortCategories(settings, document, categoriesById);

              #endregion
              #region Prodotti

              var products = DomainHelper.GetAllProducts(uow);
              // salvo tutti i prodotti attuali per cancellare quelli che non ci sono più
              var actualProductsList = products.Where(x =>
                ((x.DefaultOutputProfileChannel is IxrevexOutputProfileChannel))).ToList();

              foreach (var element in document.Descendants("Product"))
              {
                int pixelX = 0;
                int pixelY = 0;

                var code = element.Attribute("code").Value;
                var title = element.Attribute("title").Value;
                var name = element.Attribute("name").Value;

                // Products whose pixel_x or pixel_y is not an integer or is zero are skipped; if
                // such a product already existed, it stays in actualProductsList and is deleted
                // below.
                if (int.TryParse(element.Attribute("pixel_x").Value, out pixelX) &&
                    int.TryParse(element.Attribute("pixel_y").Value, out pixelY) &&
                    pixelX != 0 && pixelY != 0)
                {
                  // XmlConvert parses with invariant rules, so the price needs a dot as decimal
                  // separator, e.g. "12.50".
                  var price = XmlConvert.ToDecimal(element.Attribute("public_price").Value);
                  var smallImageHash = element.Attribute("img_lista").Value;
                  var largeImageHash = element.Attribute("img_dettaglio").Value;

                  var key = code;


                  // The channel is obtained from the profile under the product code as key, with a
                  // factory that builds a new IxrevexOutputProfileChannel.
                  var channel = (IxrevexOutputProfileChannel)outputProfile.GenerateChannel(key, session => new IxrevexOutputProfileChannel(session, code));

                  channel.Code = code;
                  // in realtà il codice che importo contiene anche linformazione sulle dimensioni => meglio mettere quel valore come nome/descrizione del canale
                  channel.Name = code;
                  
                  // le dimensioni in pixel rappresentano le dimensioni caricate sulla console in formato px (quindi a questo punto avendo indicato il DPI del file di output
                  // sarà sufficiente calcolare i px a livello di conversione per il formato di output corretto)
                  channel.MinWidth = MeasureUtils.ConvertPixelToPx(pixelX, outputProfile.DpiX);
                  // Min and max are set equal, so the channel allows exactly one size.
                  channel.MaxWidth = channel.MinWidth;
                  channel.MinHeight = MeasureUtils.ConvertPixelToPx(pixelY, outputProfile.DpiY);
                  channel.MaxHeight = channel.MinHeight;

                  channel.DpiX = 0;
                  channel.DpiY = 0;
                  
                  // Matches an existing product by its channel code, ignoring case; cm cannot be
                  // null because the list was filtered to Ixrevex channels.
                  var product = actualProductsList.FirstOrDefault(x =>
                    {
                      var cm = x.DefaultOutputProfileChannel as IxrevexOutputProfileChannel;
                      return string.Equals(cm.Code, channel.Code, StringComparison.OrdinalIgnoreCase);
                    });

                  // A new product is flagged IsImporting; an existing one loses its current
                  // presentation links, so the link created below is its only one.
                  if (product == null)
                  {
                    product = new PrintProduct(uow);
                    product.IsImporting = true;
                  }
                  else
                  {
                    // cancello i link attuali
                    product.PresentationLinks.DeleteObjectOnRemove = true;
                    uow.Delete(product.PresentationLinks);
                  }

                  product.Name = name;
                  product.DefaultOutputProfileChannel = channel;

                  var childDirectory = dir.GetChildDirectory("Images");
                  // The icon file is named by the hash of the img_lista value; if it is missing,
                  // the icon is left unchanged.
                  var file = childDirectory.GetChildFile(StringUtils.Hash(smallImageHash));
                  if (file.Exists)
                  {
                    product.SetIconByFile(file);
                  }

                  product.SetPrice(settings.DefaultPriceList, price, 0, PhotoSource.EndUserPhotos,false);

                  // The product's category comes from the id_category of its parent element; an
                  // unknown id throws, and the import stops before commit.
                  var productPresentationCategory = categoriesById[element.Parent.Attribute("id_category").Value];

                  product.CreatePresentationLink(productPresentationCategory);

                  // Removing the matched product keeps it from the deletion pass; for a new
                  // product this removes nothing.
                  actualProductsList.Remove(product);

                  IncrementProgressValue(1);
                }
              }

              // What remains are Ixrevex products that no valid Product element matched.
              foreach (var p in actualProductsList)
              {
                p.Delete();
                Logger.Info("Prodotto eliminato", LogParams.Add("Nome", p.Name));
              }

              // Categories are pruned before paging, so paging works on the reduced tree.
              categoriesById.Values.ForEach(x => { x.RemoveCategoriesWithoutChildren(); });

              categoriesById.Values.ForEach(x =>
              {
                x.ApplyPaging(8, true);
              });

              #endregion

              // The only commit; any earlier exception leaves all changes uncommitted when the
              // UnitOfWork is disposed.
              uow.CommitChanges();

              Logger.Info("Commit eseguito");

              return true;
            });
        }
      }
      catch (Exception exception)
      {
        // Failures are logged and not rethrown, so the job ends without error.
        Logger.Error(exception);
      }
    }

    private void CreateAndSortCategories(Settings settings, System.Xml.Linq.XElement element, Dictionary<string,PresentationCategory> result)
    {
      var rootCategory = settings.DefaultProductPresentationCategory;

      CreateChildrenCategories(rootCategory, element.Element("Categories"), result);
    }


    /// <summary>
    /// Walks Category elements recursively, since subcategories are nested inside their parent
    /// Category element. A duplicate id_category makes result.Add throw.
    /// </summary>
    private void CreateChildrenCategories(PresentationCategory root, System.Xml.Linq.XElement categories, Dictionary<string, PresentationCategory> result)
    {
      foreach (var category in categories.Elements("Category"))
      {
        var id_category = category.Attribute("id_category").Value;
        var title = category.Attribute("title").Value;
        var description = category.Attribute("description").Value;
        var image = category.Attribute("image").Value;
        var tag = "ixrevex-" + id_category;

        
        // Categories are matched by the "ixrevex-" tag plus the id, so renaming a category in the
        // file updates the existing one rather than duplicating it.
        var newCategory = root.Children.OfType<PresentationCategory>().FirstOrDefault(x => x.ObjectTag == tag);
        if (newCategory == null)
        {
          newCategory = new PresentationCategory(root.Session);
          newCategory.ObjectTag = tag;
        }
        
        newCategory.Name = title;
        // Both found and new categories are passed to AddChild, so a new category gets attached
        // under its root.
        root.AddChild(newCategory);
        result.Add(id_category, newCategory);

        var childDirectory = productsFile.Parent.GetChildDirectory("Images");
        var file = childDirectory.GetChildFile(StringUtils.Hash(image));
        if (file.Exists)
        {
          newCategory.SetIconByFile(file);
        }
        
        // Recurses with the current element, so the ids of nested categories land in the same
        // dictionary.
        CreateChildrenCategories(newCategory, category, result);
      }
    }
    #endregion
  }
}
