namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// What is dragged onto a page: a background ("b"), a layout ("t") or a clipart path ("c"),
    /// with the dragged object.
    /// </summary>
    public class DragEntity
    {
        public DragEntity(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
