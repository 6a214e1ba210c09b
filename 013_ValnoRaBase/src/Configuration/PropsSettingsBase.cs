/*
 * Reads settings properties from a Props object supplied by the subclass, looked up by property
 * type and name.
 */
using ValnoRa.Base.ComponentModel;
using System.Reflection;

namespace ValnoRa.Base.Configuration
{
    public abstract class PropsSettingsBase : AutoSetPropertiesObject
    {
        private Props props;

        public abstract Props GetProps();

        public override void Reload()
        {
            // The Props are fetched before the base Reload so that GetProperty reads the new set.
            this.props = this.GetProps();

            base.Reload();
        }

        protected override object GetProperty(PropertyInfo pi, object defaultValue)
        {
            return props.GetProperty(pi.PropertyType, pi.Name, defaultValue);
        }
    }
}
