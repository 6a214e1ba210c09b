/*
 * Extends the base output profile channel with one exported setting, Code, which is kept in the
 * custom property store rather than in a mapped column, while ParentTable mapping keeps the
 * channel's data in its parent's table.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLabXml
{
   [MapInheritance(MapInheritanceType.ParentTable)]
   public class QualanexWholesaleLabXmlOutputProfileChannel : OutputProfileChannel
   {
      public QualanexWholesaleLabXmlOutputProfileChannel(Session session)
         : base(session)
      {
      }

      [NonPersistent]
      [Exportable]
      [DomainField("Code", DomainFieldType.String)]
      public String Code
      {
         get { return GetCustomPropertyValue<String>("Code", null); }
         set { SetCustomPropertyValue("Code", value); }
      }

      public override String GetCustomFields()
      {
         return "Code";
      }

   }
}
