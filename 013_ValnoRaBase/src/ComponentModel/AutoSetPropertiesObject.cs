/*
 * Fills an object's own public properties from a source that a subclass supplies. Reload takes
 * every public property that has both a getter and a setter and no IgnoreAttribute, reads its
 * DefaultValueAttribute value, and hands both to the abstract GetProperty, which returns the value
 * to assign. OnAfterReload runs once, after all properties are handled.
 */
using ValnoRa.Base.Utils;
using System.Collections.Generic;
using System.Reflection;

namespace ValnoRa.Base.ComponentModel
{
    public abstract class AutoSetPropertiesObject
    {
        public virtual void Reload()
        {
            this.GetAutoSetProperties().ForEach(pi =>
            {
                var defaultValue = this.GetDefaultValue(pi);

                var propValue = this.GetProperty(pi, defaultValue);

                // When GetProperty returns null the property keeps its current value, so a source
                // can never clear a property to null.
                if (propValue != null)
                {
                    pi.SetValue(this, propValue, null);
                }
            });

            this.OnAfterReload();
        }

        protected abstract object GetProperty(PropertyInfo pi, object defaultValue);

        protected IEnumerable<PropertyInfo> GetAutoSetProperties()
        {
            List<PropertyInfo> result = new List<PropertyInfo>();

            foreach (var pi in this.GetType().GetProperties())
            {
                if (!pi.CanRead || !pi.CanWrite || CollectionUtils.HasElements(pi.GetCustomAttributes(typeof(IgnoreAttribute), true)))
                    continue;

                result.Add(pi);
            }

            return result;
        }       

        protected object GetDefaultValue(PropertyInfo pi)
        {
            foreach (var defaultValueAttribute in pi.GetCustomAttributes(typeof(System.ComponentModel.DefaultValueAttribute), true))
            {
                var dvAttr = (System.ComponentModel.DefaultValueAttribute)defaultValueAttribute;
                // Only the first DefaultValueAttribute found is used; a property without one gets
                // null as its default.
                return dvAttr.Value;
            }

            return null;
        }

        protected virtual void OnAfterReload()
        {
        }
    }
}
