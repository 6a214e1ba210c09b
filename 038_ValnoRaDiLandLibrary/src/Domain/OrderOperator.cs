using System;
using System.Linq;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A shop operator who signs the orders he takes with his code.
    /// </summary>
    [DomainObject("Order operator", "Name", "Name")]
    public class OrderOperator : DomainObject
    {
        public OrderOperator(Session session) : base(session)
        { }

        [DomainField("Codice", DomainFieldType.String)]
        public string Code
        {
            get { return GetPropertyValue<string>("Code"); }
            set { SetPropertyValue<string>("Code", value); }
        }

        [DomainField("Nome", DomainFieldType.String)]
        public string Name
        {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue<string>("Name", value); }
        }

        /// <summary>
        /// The operator with the given code (case ignored), or null.
        /// </summary>
        public static OrderOperator GetOrderOperatorByCode(Session session, string code)
        {
            return new XPCollection<OrderOperator>(session).FirstOrDefault(x => String.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        public static bool ThereAreOperators()
        {
            using (var session = new Session())
            {
                return new XPCollection<OrderOperator>(session).Count > 0;
            }
        }

        public override string GetFields()
        {
            return "Name,Code";
        }
    }
}
