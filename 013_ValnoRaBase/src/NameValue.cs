/*
 * A generic name and value pair: Name and Value stay settable, while GroupPosition is fixed at
 * construction and is null unless given.
 */
namespace ValnoRa.Base
{
    public class NameValue<TName, TValue>
    {
        public NameValue(TName name, TValue value, int? groupPosition = null)
        {
            this.Name = name;
            this.GroupPosition = groupPosition;
            this.Value = value;
        }

        public int? GroupPosition { get; private set; }

        public TName Name { get; set; }

        public TValue Value { get; set; }
    }
}
