namespace ValnoRa.DiLand.Library.Domain.Products {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DevExpress.Xpo;

    /// <summary>
    /// A gadget of a LuminSys lab's GetPhoto catalogue: the lab's product id and, for a gadget
    /// made of several articles, the article code of each page (separated by ';').
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class GetPhotoProduct : GadgetProduct {

        public GetPhotoProduct(Session session)
            : base(session) {
        }

        [Exportable]
        [NonPersistent]
        public string GeneralDigitProductId {
            get { return GetCustomPropertyValue<string>("GeneralDigitProductId", null); }
            set { SetCustomPropertyValue<string>("GeneralDigitProductId", value); }
        }

        [Exportable]
        [NonPersistent]
        public string Subarticles {
            get { return GetCustomPropertyValue<string>("Subarticles", null); }
            set { SetCustomPropertyValue<string>("Subarticles", value); }
        }

        public IList<string> GetSubarticles() {
            return (Subarticles ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
        }
    }
}
