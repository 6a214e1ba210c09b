/*
 * Each channel keeps its product id and format as custom properties, not table columns, and the
 * format alone decides whether the channel is a PDF channel, which in turn switches off enlarging.
 * Order fields are not fixed per channel: each request reads the owning profile's end-user detail
 * setting through OutputProfile. Default products are one gadget whose orientation comes from the
 * channel's width and height.
 */
using System;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Harrier
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class HarrierOutputProfileChannel : OutputProfileChannel
    {
        public bool AsPdf
        {
            // Channels whose Format is "PDF" in any letter case are treated as PDF output.
            get { return string.Equals(Format, "PDF", StringComparison.OrdinalIgnoreCase); }
        }
        public HarrierOutputProfileChannel(Session session) : base(session) { }

        /// <summary>
        /// This constructor sets only the product id, the size and the non-variable flag; bleed,
        /// tolerance and format are not set here.
        /// </summary>
        public HarrierOutputProfileChannel(Session session, string pcode, double widthInMm, double heightInMm) : this(session)
        {
            IsVariable = false;
            ProductId = pcode;
            HeightInMm = heightInMm;
            WidthInMm = widthInMm;
        }

        [Exportable()]
        [DomainField("Format", DomainFieldType.String)]
        [NonPersistent]
        public string Format
        {
            // Changing Format changes AsPdf, and with it CanEnlarge, at once, since both are
            // computed on every read.
            get { return GetCustomPropertyValue<string>("Format", null); }
            set { SetCustomPropertyValue("Format", value); }
        }

        [DomainField("ProductId", DomainFieldType.String)]
        [NonPersistent]
        [Exportable()]
        public string ProductId
        {
            // The profile's spreadsheet import fills this from the ProductId column and uses it to
            // find the channel again on a later import.
            get { return GetCustomPropertyValue<string>("ProductId", null); }
            set { SetCustomPropertyValue("ProductId", value); }
        }

        /// <summary>
        /// PDF channels never allow enlarging; other channels always do.
        /// </summary>
        public override bool CanEnlarge()
        {
            if (AsPdf)
            {
                return false;
            }
            return true;
        }

        public override string GetCustomFields()
        {
            return "BleedLeftInMm*+BleedTopInMm+BleedRightInMm+BleedBottomInMm,ToleranceLeftInMm*+ToleranceTopInMm+ToleranceRightInMm+ToleranceBottomInMm,ProductId+Format";
        }

        public override string GetOrderFields()
        {
            // The channel must belong to a HarrierOutputProfile; a profile of any other type makes
            // this cast throw.
            var op = (HarrierOutputProfile)OutputProfile;

            // Full address asks for title, names, address and e-mail; any other setting asks only
            // for first and last name.
            switch (op.EndUserDetails)
            {
                case HarrierEndUserDetails.FullAddress:
                    return "EndUserTitle+_EndUserFirstName+EndUserLastName,EndUserAddressLine1+?EndUserAddressLine2,EndUserPostCode+EndUserCity+?EndUserCounty+EndUserCountryCode,EndUserEmail";
            }

            return "_EndUserFirstName,EndUserLastName";
        }

        protected override System.Collections.Generic.IEnumerable<Product> GenerateDefaultProducts(Session session)
        {
            // Orientation follows the channel size, with a square channel counting as vertical.
            yield return new GadgetProduct(session) { Orientation = (WidthInMm > HeightInMm ? GadgetProductOrientation.Horizontally : GadgetProductOrientation.Vertically) };
        }
    }
}
