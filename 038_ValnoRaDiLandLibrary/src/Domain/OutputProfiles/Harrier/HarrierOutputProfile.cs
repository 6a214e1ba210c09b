/*
 * Builds this profile's channels and default products from a spreadsheet, stamps orders with a
 * number made from the machine name and a timestamp, and pushes marketing e-mails over FTP.
 * GenerateChannels reads the first sheet row by row and gets one channel per product id. For a new
 * channel it creates a matching product; otherwise it finds the existing one. It then tunes the
 * product's type-specific settings. GetUniqueOrderNumber supplies numbers to both
 * FormatEnvelopeNumber and TransferOrderAgain, and the latter rewrites the order XML and renames
 * the order folder to match. The profile's settings are custom property values keyed by string,
 * and which of them GetCustomFields exposes depends on EndUserDetails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;

using DevExpress.Xpo;

using Rebex.Net;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Harrier
{
    /// <summary>
    /// With XPO's ParentTable mapping this profile is stored in its parent's table, and the
    /// settings below are kept in the custom property store rather than in columns of their own.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("KisLab")]
    public class HarrierOutputProfile : TransferOrderOutputProfile
    {
        public HarrierOutputProfile(Session session) : base(session) { }

        [Exportable(Overwrite = false)]
        [DomainField("Account Num", DomainFieldType.String)]
        [NonPersistent]
        public string AccountNum
        {
            get { return GetCustomPropertyValue<string>("AccountNum", null); }
            set { SetCustomPropertyValue("AccountNum", value); }
        }

        [Exportable(Overwrite=false)]
        [DomainField("End User Details", DomainFieldType.HarrierEndUserDetails)]
        [NonPersistent]
        public HarrierEndUserDetails EndUserDetails
        {
            // Defaults to FullAddress when nothing is stored; GetCustomFields adds the shop fields
            // only when this is FirstNameAndLastName.
            get { return GetCustomPropertyValue("EndUserDetails", HarrierEndUserDetails.FullAddress); }
            set
            {
                SetCustomPropertyValue("EndUserDetails", value);
                // Raised after storing, because the list returned by GetCustomFields changes with
                // this value.
                OnPresentationChanged();
            }
        }

        public override bool DravezaAlwaysPrintTicketOnChannel
        {
            get { return true; }
        }

        [NonPersistent]
        [DomainField("Address Line 1", DomainFieldType.String)]
        [Exportable(Overwrite=false)]
        public string ShopAddressLine1
        {
            // The Shop address, city, country code, county and post code properties use keys
            // prefixed EndUser, so changing a key here would stop previously stored values from
            // being found.
            get { return GetCustomPropertyValue<string>("EndUserAddressLine1", null); }
            set { SetCustomPropertyValue("EndUserAddressLine1", value); }
        }

        [Exportable(Overwrite=false)]
        [NonPersistent]
        [DomainField("Address Line 2", DomainFieldType.String)]
        public string ShopAddressLine2
        {
            get { return GetCustomPropertyValue<string>("EndUserAddressLine2", null); }
            set { SetCustomPropertyValue("EndUserAddressLine2", value); }
        }

        [NonPersistent]
        [DomainField("Address Line 3", DomainFieldType.String)]
        [Exportable(Overwrite=false)]
        public string ShopAddressLine3
        {
            get { return GetCustomPropertyValue<string>("EndUserAddressLine3", null); }
            set { SetCustomPropertyValue("EndUserAddressLine3", value); }
        }

        [Exportable(Overwrite=false)]
        [NonPersistent]
        [DomainField("City", DomainFieldType.String)]
        public string ShopCity
        {
            get { return GetCustomPropertyValue<string>("EndUserCity", null); }
            set { SetCustomPropertyValue("EndUserCity", value); }
        }

        [Exportable(Overwrite=false)]
        [NonPersistent]
        [DomainField("Country Code", DomainFieldType.String)]
        public string ShopCountryCode
        {
            get { return GetCustomPropertyValue<string>("EndUserCountryCode", null); }
            set { SetCustomPropertyValue("EndUserCountryCode", value); }
        }

        [Exportable(Overwrite=false)]
        [NonPersistent]
        [DomainField("County", DomainFieldType.String)]
        public string ShopCounty
        {
            get { return GetCustomPropertyValue<string>("EndUserCounty", null); }
            set { SetCustomPropertyValue("EndUserCounty", value); }
        }

        [Exportable(Overwrite=false)]
        [NonPersistent]
        [DomainField("E-mail", DomainFieldType.String)]
        public string ShopEmail
        {
            get { return GetCustomPropertyValue<string>("ShopEmail", null); }
            set { SetCustomPropertyValue("ShopEmail", value); }
        }

        [Exportable(Overwrite=false)]
        [NonPersistent]
        [DomainField("Shop Name", DomainFieldType.String)]
        public string ShopName
        {
            get { return GetCustomPropertyValue<string>("ShopName", null); }
            set { SetCustomPropertyValue("ShopName", value); }
        }

        [Exportable(Overwrite=false)]
        [NonPersistent]
        [DomainField("Post Code", DomainFieldType.String)]
        public string ShopPostCode
        {
            get { return GetCustomPropertyValue<string>("EndUserPostCode", null); }
            set { SetCustomPropertyValue("EndUserPostCode", value); }
        }

        public override bool SupportsEmailMarketing
        {
            get { return true; }
        }

        public override bool SupportsShippingMethods
        {
            get { return true; }
        }

        public override bool UseEnvelopeNumberAsOrderNumber
        {
            get { return true; }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // XPO calls AfterConstruction only for newly created objects, so a loaded profile
            // keeps its saved name.
            Name = "KisLab";
        }

        public override bool ApplyWhiteBorders()
        {
            return true;
        }

        public override bool CanEnlarge()
        {
            return true;
        }

        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            return true;
        }

        public override bool CanReduce()
        {
            return true;
        }

        public override void GenerateChannels(FileInfoEx file)
        {
            if (file != null && file.Exists)
            {
                // Only the first sheet is read; each row is one product and needs ProductId, Name,
                // Type, Format, Width, Height, Bleed, Tolerance, CanvasFrameDepth, CanvasRearWrap,
                // DPI and SpiralBinding columns, since the DataRow indexer throws for a missing
                // column.
                var excel = ValnoRa.Base.Utils.ExcelUtils.GetDataSet(file.FullName);
                DataTable columnTable = excel.Tables[0];
                // Created once per file and used only for rows whose channel already exists, to
                // find the product that points at it.
                var availableProducts = new XPCollection<Product>(Session);

                foreach (DataRow dr in columnTable.Rows)
                {
                    var productId = dr["ProductId"].ToString();
                    if (StringUtils.IsNullOrEmpty(productId))
                    {
                        // The first row with an empty ProductId ends the import, so any rows after
                        // a blank one are ignored.
                        break;
                    }
                    var productName = dr["Name"].ToString();
                    var format = dr["Type"].ToString();
                    // Decimal commas become points and XmlConvert parses independently of culture,
                    // so "210,5" and "210.5" both give 210.5.
                    var width = XmlConvert.ToDouble(dr["Width"].ToString().Replace(',', '.'));
                    var height = XmlConvert.ToDouble(dr["Height"].ToString().Replace(',', '.'));
                    var bleed = ReadThickness(dr, "Bleed");
                    var tolerance = ReadThickness(dr, "Tolerance");
                    // These are parsed for every row, whatever its type, so each row needs whole
                    // numbers here even when its product never uses them.
                    var canvasFrameDepth = int.Parse(dr["CanvasFrameDepth"].ToString());
                    var canvasRearWrap = int.Parse(dr["CanvasRearWrap"].ToString());
                    var dpi = int.Parse(dr["DPI"].ToString());
                    var spiralBinding = int.Parse(dr["SpiralBinding"].ToString());
                    
                    // Name and id combine as e.g. "Poster (P1)"; GenerateChannel gets it with a
                    // factory for HarrierOutputProfileChannel, and its result is cast to that
                    // type.
                    var channelName = string.Format("{0} ({1})", productName, productId);

                    var channel = (HarrierOutputProfileChannel)GenerateChannel(channelName, s => new HarrierOutputProfileChannel(s));
                    channel.ProductId = productId;
                    // Format comes from the Format column, while the product type switch below
                    // uses the Type column.
                    channel.Format = dr["Format"].ToString();
                    // The sheet's size includes bleed and the channel stores the trim size: width
                    // 216 with a uniform bleed of 3 gives 216 - 3 - 3 = 210.
                    channel.WidthInMm = width - bleed.Left - bleed.Right;
                    channel.HeightInMm = height - bleed.Top - bleed.Bottom;
                    channel.DpiX = dpi;
                    channel.DpiY = dpi;
                    channel.BleedLeftInMm = bleed.Left;
                    channel.BleedTopInMm = bleed.Top;
                    channel.BleedRightInMm = bleed.Right;
                    channel.BleedBottomInMm = bleed.Bottom;
                    channel.ToleranceLeftInMm = tolerance.Left;
                    channel.ToleranceTopInMm = tolerance.Top;
                    channel.ToleranceRightInMm = tolerance.Right;
                    channel.ToleranceBottomInMm = tolerance.Bottom;

                    // A channel that already existed gets no new product; instead the product
                    // whose DefaultOutputProfileChannel is this channel is looked up, and if none
                    // is found the type-specific settings below are skipped.
                    Product defaultProduct = null;

                    // Create new product if necessary
                    if (Session.IsNewObject(channel))
                    {
                        // Type is matched case-insensitively, so "Canvas" and "canvas" choose the
                        // same product.
                        switch (format.ToLower())
                        {
                            case "cal13":
                                defaultProduct = new DalvoVikCalendarProduct(Session) { MonthsPerPage = 1, IncludeCover = true };
                                break;
                            case "cal26":
                                defaultProduct = new DalvoVikDoublePageCalendarProduct(Session);
                                break;
                            case "gift":
                                defaultProduct = new GadgetProduct(Session);
                                break;
                            case "canvas":
                                defaultProduct = new CanvasProduct(Session);
                                break;
                            default:
                                int od;
                                // Otherwise "gift" is stripped and the rest parsed as a page
                                // count, so "Gift24" makes a 24-page multi-page gadget, while a
                                // value such as "A4" that doesn't parse falls back to a print
                                // product.
                                if (int.TryParse(format.ToLower().Replace("gift", string.Empty), out od))
                                    defaultProduct = new MultiPageGadgetProduct(Session) { NumberOfPages = od };
                                else
                                    defaultProduct = new PrintProduct(Session);
                                break;
                        }

                        // Linking the product back to the channel is what lets a later import of
                        // the same sheet find it through availableProducts.
                        defaultProduct.Name = productName;
                        defaultProduct.DefaultOutputProfileChannel = channel;
                    }
                    else
                    {
                        defaultProduct = availableProducts.FirstOrDefault(x => x.DefaultOutputProfileChannel == channel);
                    }

                    if (defaultProduct != null)
                    {
                        // Each IfType runs only when the product is an instance of that type, so
                        // these settings are reapplied on every import to new and existing
                        // products alike, and a product matching several types gets each block.
                        IfType<CanvasProduct>(defaultProduct, x =>
                                                                    {
                                                                        x.BorderSizeInMm = canvasFrameDepth;
                                                                        x.RearWrapSizeInMm = canvasRearWrap;
                                                                    });
                        IfType<GadgetProduct>(defaultProduct, x =>
                                                                  {
                                                                      // Only strictly wider than tall counts as
                                                                      // horizontal; a square channel is vertical.
                                                                      x.Orientation = (channel.WidthInMm > channel.HeightInMm
                                                                                           ? GadgetProductOrientation.Horizontally
                                                                                           : GadgetProductOrientation.Vertically);
                                                                  });
                        IfType<DalvoVikCalendarProduct>(defaultProduct, x =>
                                                                            {
                                                                                x.Orientation = (channel.WidthInMm>channel.HeightInMm
                                                                                                     ? ProductOrientation.Horizontally
                                                                                                     : ProductOrientation.Vertically);
                                                                                x.SpiralBindingSizeInMm = spiralBinding;
                                                                                // The calendar's page padding takes the channel's
                                                                                // tolerance on each side.
                                                                                x.PagePaddingLeftInMm = tolerance.Left;
                                                                                x.PagePaddingTopInMm = tolerance.Top;
                                                                                x.PagePaddingRightInMm = tolerance.Right;
                                                                                x.PagePaddingBottomInMm = tolerance.Bottom;
                                                                            });
                        IfType<DalvoVikDoublePageCalendarProduct>(defaultProduct, x =>
                                                                                      {
                                                                                          x.Orientation = (channel.WidthInMm > channel.HeightInMm
                                                                                                               ? ProductOrientation.Horizontally
                                                                                                               : ProductOrientation.Vertically);
                                                                                          x.SpiralBindingSizeInMm = spiralBinding;
                                                                                          x.PagePaddingLeftInMm = tolerance.Left;
                                                                                          x.PagePaddingTopInMm = tolerance.Top;
                                                                                          x.PagePaddingRightInMm = tolerance.Right;
                                                                                          x.PagePaddingBottomInMm = tolerance.Bottom;
                                                                                      });
                    }
                }
            }
        }

        public override string GetCustomFields()
        {
            var shopFields = string.Empty;
            // Shop fields are listed only for FirstNameAndLastName; otherwise the result is just
            // "AccountNum,EndUserDetails," with its trailing comma.
            if (EndUserDetails == HarrierEndUserDetails.FirstNameAndLastName)
                shopFields = "ShopName,ShopAddressLine1,ShopAddressLine2,ShopAddressLine3,ShopPostCode,ShopCity,ShopCounty,ShopCountryCode,ShopEmail";

            return "AccountNum,EndUserDetails," + shopFields;
        }

        public override string GetFileFilterForChannelsGeneration()
        {
            // Both halves of the filter are *.xlsx, matching the spreadsheet format
            // GenerateChannels reads.
            return "*.xlsx|*.xlsx";
        }

        public override string GetFtpTemporaryUploadingName(string name)
        {
            // Returning the name unchanged means files are uploaded directly under their final
            // name.
            return name;
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(HarrierOutputProfileChannel);
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new HarrierProcessOrderEnvelopeJob(orderEnvelopeKey);
        }

        public string GetUniqueOrderNumber()
        {
            // Up to five characters of the machine name (KisMachineName, or
            // Environment.MachineName when OrDefault falls back) followed by a 14-digit local
            // timestamp; two calls on one machine within the same second return the same value.
            return (DomainGlobal.KisMachineName.OrDefault(Environment.MachineName)).Left(5) + DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        public override void TransferOrderAgain(TransferOrder order)
        {
            // Only the order's first subdirectory and the first XML file in it are used, and First
            // throws if either is missing.
            var orderNumber = GetUniqueOrderNumber();
            var orderDir = order.Directory.GetDirectories("*").First();
            var xmlFile = orderDir.GetFiles("*.xml").First();
            // The new file is written beside the old one before the old one is deleted, and the
            // folder is moved last because both files live inside it.
            var overrideFile = xmlFile.Parent.GetChildFile(string.Format("Order_{0}.xml", orderNumber));
            var xdoc = XDocument.Load(xmlFile.FullName);
            // SetElementValue replaces the root's UniqueOrderNumber child, or adds it if the root
            // has none.
            xdoc.Root.SetElementValue("UniqueOrderNumber", orderNumber);
            xdoc.Save(overrideFile.FullName);
            xmlFile.SafeDelete();

            var orderNewDir = orderDir.Parent.GetChildDirectory(orderNumber, false).FullName;
            // The target goes through PathUtils.GetUniqueDirectoryName before the move, so the
            // folder name can differ from the number written into the XML.
            var orderNewDirUnique = PathUtils.GetUniqueDirectoryName(orderNewDir);
            System.IO.Directory.Move(orderDir.FullName, orderNewDirUnique);
        }

        public override bool UploadMarketingEndUserDetails(ICollection<MarketingEndUserDetails> items)
        {
            // Duplicates are removed with the default string comparison, so two addresses
            // differing only in letter case are both sent.
            var emails = items.Select(x => x.Email).Distinct().ToList();

            // FTP profiles are tried in order; the first successful upload returns true so later
            // profiles receive nothing, and a failing profile is logged before the next one is
            // tried.
            foreach (var uploadProfile in UploadProfiles.OfType<FtpUploadProfile>())
            {
                try
                {
                    using(var client = uploadProfile.ConnectToFtp())
                    {
                        var xdoc = new XElement("Emails");
                        // Each upload is tagged with the machine name, using the same fallback as
                        // GetUniqueOrderNumber, and the entry assembly's informational version.
                        xdoc.SetAttributeValue("Machine", DomainGlobal.KisMachineName.OrDefault(System.Environment.MachineName));
                        xdoc.SetAttributeValue("LanrenexVersion", new AssemblyInformation(System.Reflection.Assembly.GetEntryAssembly()).InformationalVersion);
                        foreach (var email in emails)
                        {
                            xdoc.Add(new XElement("Email", email));
                        }
                        // A new GUID in the file name gives every upload a distinct name on the
                        // server.
                        client.PutFile(xdoc.ToStream(), string.Format("OStatus_{0}.xml", Guid.NewGuid()));
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(this).Error(ex);
                }
            }
            // Reached when there are no FTP upload profiles or every one of them threw.
            return false;
        }

        public override bool UploadReceipts()
        {
            return UploadReceiptsToDraveza();
        }

        protected override void AddSupportedUploadProfileType(Action<Type> add)
        {
            base.AddSupportedUploadProfileType(add);

            // FTP is added after whatever upload profile types the base profile supports.
            add(typeof(FtpUploadProfile));
        }

        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            // The candidate number is ignored; envelopes get the same machine-and-timestamp number
            // that is also used as the order number.
            return GetUniqueOrderNumber();
        }
        
        private void IfType<T>(object obj, Action<T> action)
            where T : class
        {
            // An as-cast, so a null or unrelated object simply skips the action.
            var typedObj = obj as T;
            if (typedObj != null)
                action(typedObj);
        }
        
        private Thickness ReadThickness(DataRow dr, string field)
        {
            var content = dr[field].ToString();

            // Empty content means no margin on any side.
            if(StringUtils.IsNullOrEmpty(content))
                return new Thickness(0);

            // A comma separates four values in left, top, right, bottom order, as the WPF
            // Thickness constructor takes them, so "3,0,3,0" gives 3 left and right and 0 top and
            // bottom; a comma therefore can't serve as a decimal separator here, and each part
            // goes through double.Parse with the current culture.
            if (content.Contains(','))
            {
                var comma = content.Split(',');
                var values = comma.Select(x=>double.Parse(x)).ToArray();
                return new Thickness(values[0], values[1], values[2], values[3]);
            }

            // A single value applies to all four sides, so "3" gives a bleed of 3 everywhere.
            return new Thickness(double.Parse(content));
        }
    }
}
