namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys
{
    using System.Linq;
    using System.Xml.Linq;

    using DevExpress.Xpo;

    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.Logging;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain.Products;

    /// <summary>
    /// Makes the lab's GetPhoto gadgets, on the profile's GetPhoto channel, from Products.xml in
    /// its GetPhoto folder (a Product element each: Id, Name, optional Subarticles). Gadgets
    /// already made are left as they are unless regeneration is forced; nothing is made unless
    /// the profile asks for GetPhoto products.
    /// </summary>
    internal class UpdateGetPhotoProductsJob : Job
    {
        private readonly int outputProfileOid;

        private readonly FileInfoEx productsFile;

        private readonly bool forceRegeneration;

        public UpdateGetPhotoProductsJob(LuminSysOutputProfile outputProfile, bool forceRegeneration)
        {
            this.Logger = LogManager.GetLogger(this);
            this.outputProfileOid = outputProfile.Oid;
            this.productsFile = outputProfile.GetDrariNoory.GetChildFile("Products.xml");
            this.forceRegeneration = forceRegeneration;
        }

        public override bool CanExecute()
        {
            return this.productsFile.Exists;
        }

        protected override void OnExecute()
        {
            using (var uow = new UnitOfWork())
            {
                var outputProfile = uow.GetObjectByKey<LuminSysOutputProfile>(this.outputProfileOid);
                if (outputProfile == null || !outputProfile.CreateGetPhotoProducts)
                {
                    return;
                }

                var channel = outputProfile.Channels.FirstOrDefault(x => x.Name == "GetPhoto");
                var products = DomainHelper.GetAllProducts(uow).OfType<GetPhotoProduct>().ToList();
                foreach (var element in XElement.Load(this.productsFile.FullName).Elements("Product"))
                {
                    var id = element.Attribute("Id").Value;
                    var product = products.FirstOrDefault(x => x.GeneralDigitProductId == id);
                    if (product == null)
                    {
                        product = new GetPhotoProduct(uow) { GeneralDigitProductId = id, DefaultOutputProfileChannel = channel };
                    }
                    else if (!this.forceRegeneration)
                    {
                        continue;
                    }

                    product.Name = element.Attribute("Name").Value;
                    product.Subarticles = element.GetAttributeValueOrDefault("Subarticles", (string)null);
                    this.Logger.Info("GetPhoto", LogParams.Add("Id", id).And("Name", product.Name));
                }

                uow.CommitChanges();
            }
        }
    }
}
