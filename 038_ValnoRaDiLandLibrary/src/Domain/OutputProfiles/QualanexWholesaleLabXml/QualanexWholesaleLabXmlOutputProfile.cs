/*
 * Defines a minilab output profile that creates a processing job for each envelope and hands it
 * the profile's destination folder. On construction it sets a default name and a destination under
 * the system drive root. It keeps two settings, customer id and shipping fee product number, in
 * the custom property store, and lists them in GetCustomFields together with Destination. The
 * profile allows enlarging, reducing and white borders, accepts any pair of order lines in one
 * envelope, and composes all pages before processing.
 */
using System;
using System.IO;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLabXml
{
   /// <summary>
   /// With ParentTable mapping, XPO keeps this subclass's data in the base profile table rather
   /// than in a table of its own.
   /// </summary>
   [MapInheritance(MapInheritanceType.ParentTable)]
   [CreableType("Qualanex Wholesale Lab Xml")]
   public class QualanexWholesaleLabXmlOutputProfile : MinilabOutputProfile
   {
      public QualanexWholesaleLabXmlOutputProfile(Session session)
         : base(session)
      {}

      public override bool ComposeAllPagesBeforeProcess
      {
         get { return true; }
      }

      [DomainField("Customer ID", DomainFieldType.String)]
      [NonPersistent]
      public String CustomerID
      {
         // NonPersistent because the value lives in the custom property store under the key
         // CustomerID rather than in a mapped column; it reads as null when unset.
         get { return GetCustomPropertyValue<String>("CustomerID", null); }
         set { SetCustomPropertyValue("CustomerID", value); }
      }

      [DomainField("Shipping Fee Product Number", DomainFieldType.String)]
      [NonPersistent]
      public String ShippingFeeProductNumber
      {
         get { return GetCustomPropertyValue<String>("ShippingFeeProductNumber", null); }
         set { SetCustomPropertyValue("ShippingFeeProductNumber", value); }
      }

      public override void AfterConstruction()
      {
         base.AfterConstruction();

         Name = "Qualanex Wholesale Lab Xml";
         Destination = Path.Combine(PathUtils.SystemDriveRoot, "WholesaleLab");
      }

      public override Boolean ApplyWhiteBorders()
      {
         return true;
      }

      public override Boolean CanEnlarge()
      {
         return true;
      }

      public override Boolean CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
      {
         return true;
      }

      public override Boolean CanReduce()
      {
         return true;
      }

      public override String GetCustomFields()
      {
         return "CustomerID,ShippingFeeProductNumber,Destination";
      }

      public override Type GetOutputProfileChannelType()
      {
         return typeof(QualanexWholesaleLabXmlOutputProfileChannel);
      }

      public override ProcessOrderEnvelopeJob GetProcessJob(Object orderEnvelopeKey)
      {
         return new QualanexWholesaleLabXmlProcessOrderEnvelopeJob(orderEnvelopeKey, Destination);
      }

      /// <summary>
      /// Delegates to the shared helper with a limit of five digits; the empty prefix adds nothing.
      /// </summary>
      protected override String FormatEnvelopeNumber(Int32 candidateNumber)
      {
         String res = String.Empty;
         return res + FormatEnvelopeNumberByMaxDigits(candidateNumber, 5);
      }
   }
}
