using WIA;

namespace ValnoRa.DiLand.OrderCreation.Libraries
{
    internal static partial class WiaExtensions
    {
        /// <summary>
        /// The value of the property with this name, or null when there is none.
        /// </summary>
        private static object GetPropValue(WIA.Properties props, string key)
        {
            foreach (Property property in props)
            {
                if (property.Name == key)
                {
                    return property.get_Value();
                }
            }

            return null;
        }
    }
}
