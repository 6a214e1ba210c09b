using System;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A product an output profile channel offers to create: its priority in the list, the type
    /// name shown to the user and how to make it.
    /// </summary>
    public class CreableProduct
    {
        private readonly Func<Session, Product> create;

        public CreableProduct(int priority, string productType, Func<Session, Product> create)
        {
            Priority = priority;
            ProductType = productType;
            this.create = create;
        }

        public string Name { get; set; }

        public OutputProfileChannel OutputProfileChannel { get; set; }

        public int Priority { get; private set; }

        public string ProductType { get; private set; }

        public Product Create(Session session)
        {
            return create(session);
        }
    }
}
