/*
 * Configuration object for an order tag holding one string Value, the only field GetFields lists;
 * validation rejects a null or empty Value with the value-is-mandatory message key.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("S_Config_OrderTags_SingularName", "Value", "Value")]
    public class OrderTag : DomainObject
    {
        public OrderTag(Session session)
            : base(session)
        { }

        [Exportable()]
        [DomainField("S_Config_OrderOperators_Value", DomainFieldType.String)]
        public String Value
        {
            get { return GetPropertyValue<String>("Value"); }
            set { SetPropertyValue<String>("Value", value); }
        }

        /// <summary>
        /// Adds nothing beyond the base initialisation.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public override string GetFields()
        {
            return "Value";
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            if (String.IsNullOrEmpty(Value))
            {
                add("S_Config_OrderTags_Errors_ValueIsMandatory");
            }
        }
    }
}
