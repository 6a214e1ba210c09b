/*
 * Pairs a numeric id with a display name, both fixed at construction.
 */
namespace ValnoRa.Base.Imaging
{
    public class ImageFilter
    {
        public ImageFilter(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }
    }
}
