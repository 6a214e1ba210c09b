/*
 * Defines the shared base for items placed on a page: position, size, angle, stacking, opacity and
 * editing flags, and how these go to and from an "I" XML element. GetNode and LoadFromNode handle
 * the common attributes, then call AddAttributes and LoadAttributes, which subclasses override for
 * their own data. Rendering goes through AddToCanvas, which gets a WPF element from the subclass's
 * ToWpfElement and places it at the rectangle from ToReducedRect.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using ValnoRa.Base;
    using ValnoRa.Base.SL.Compatibility;
    using ValnoRa.ZenmeNix.Flexy.Controls;
    using System.ComponentModel;
    using ValnoRa.Base.Utils;

    public abstract class FlexyPageItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Sets the same defaults that LoadFromNode uses for missing attributes, except position
        /// and size. These stay 0 here but default to 1 when loaded.
        /// </summary>
        public FlexyPageItem(FlexyPage parent)
        {
            this.Parent = parent;
            this.Opacity = 1;
            this.ShadowDepth = 0;
            this.HorizontalAnchor = FlexyPageItemAnchor.Center;
            this.VerticalAnchor = FlexyPageItemAnchor.Center;
            this.CanDelete = true;
            this.CanMoveAndResize = true;
            this.IsHitTestVisible = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Angle { get; set; }

        /// <summary>
        /// The name of the ID photo card graphic frame the item was made from (038).
        /// </summary>
        public string IDPhotoCardGraphicFrameName { get; set; }

        /// <summary>
        /// The item's order among the items of its layout (038).
        /// </summary>
        public int Position { get; set; }

        public bool CanDelete { get; set; }

        public bool CanMoveAndResize { get; set; }

        public int Height { get; set; }

        public FlexyPageItemAnchor HorizontalAnchor { get; set; }

        public bool IsHitTestVisible { get; set; }

        public double Opacity { get; set; }

        public FlexyPage Parent { get; set; }

        public int ShadowDepth { get; set; }

        public FlexyPageItemAnchor VerticalAnchor { get; set; }

        public int Width { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int ZIndex { get; set; }

        internal virtual bool HasToCreateNewRenderCanvas
        {
            get { return false; }
        }

        /// <summary>
        /// Does nothing in the base. Subclasses that hold content override it.
        /// </summary>
        public virtual void ClearContent()
        {
        }

        /// <summary>
        /// Writes the common attributes first, then lets the subclass add its own to the same
        /// element. IDPhotoCardGraphicFrameName and Position are not among the common attributes
        /// written here.
        /// </summary>
        public XElement GetNode()
        {
            XElement node = new XElement("I");

            node.SetAttributeConvertedValue("X", this.X);
            node.SetAttributeConvertedValue("Y", this.Y);
            node.SetAttributeConvertedValue("Width", this.Width);
            node.SetAttributeConvertedValue("Height", this.Height);
            node.SetAttributeConvertedValue("Angle", this.Angle);
            node.SetAttributeConvertedValue("ZIndex", this.ZIndex);
            node.SetAttributeConvertedValue("Opacity", this.Opacity);
            node.SetAttributeConvertedValue("ShadowDepth", this.ShadowDepth);
            node.SetAttributeConvertedValue("HorizontalAnchor", this.HorizontalAnchor);
            node.SetAttributeConvertedValue("VerticalAnchor", this.VerticalAnchor);
            node.SetAttributeConvertedValue("CanMoveAndResize", this.CanMoveAndResize);
            node.SetAttributeConvertedValue("CanDelete", this.CanDelete);
            node.SetAttributeConvertedValue("IsHitTestVisible", this.IsHitTestVisible);

            this.AddAttributes(node);

            return node;
        }

        /// <summary>
        /// Defaults to true, so an item counts as having content unless a subclass overrides this.
        /// VerifyChanges skips images whose HasContent returns false when matching.
        /// </summary>
        public virtual bool HasContent()
        {
            return true;
        }

        public abstract FlexyPageItemControl ToDesignerElement();

        /// <summary>
        /// Maps the item's rectangle, given in the parent page's Width and Height space, into a
        /// target area of width by height. GetInnerRect combines the target rectangle with the page
        /// size. GetReducedRect then converts the item rectangle using the page size and that inner
        /// rectangle. Parent must be set.
        /// </summary>
        public Rect ToReducedRect(double width, double height)
        {
            Size parentSize = new Size((double)this.Parent.Width, this.Parent.Height);

            var innerRect = SizeUtils.GetInnerRect(new Rect(0, 0, width, height), parentSize);

            return SizeUtils.GetReducedRect(parentSize, new Rect(this.X, this.Y, this.Width, this.Height), innerRect);
        }

        public abstract FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY);

        /// <summary>
        /// The element is built for the full canvas size, then positioned and sized from
        /// ToReducedRect. Dpi values of 0 are passed on to ToWpfElement as they are.
        /// </summary>
        internal void AddToCanvas(Canvas canvas, int dpiX = 0, int dpiY = 0)
        {
            Size size = new Size(canvas.Width, canvas.Height);
            FrameworkElement child = this.ToWpfElement(size, dpiX, dpiY);
            var position = this.ToReducedRect(canvas.Width, canvas.Height);
            Canvas.SetLeft(child, position.X);
            Canvas.SetTop(child, position.Y);

            // The explicit Width and Height replace whatever size ToWpfElement gave the element,
            // so it fills its computed rectangle.
            child.Width = position.Width;
            child.Height = position.Height;

            canvas.Children.Add(child);
        }

        protected virtual void AddAttributes(XElement r)
        {
        }

        protected virtual void LoadAttributes(XElement node)
        {
        }

        /// <summary>
        /// Missing attributes take the defaults shown. LoadAttributes runs after all common values
        /// are set, so subclass loading sees them.
        /// </summary>
        protected void LoadFromNode(XElement node)
        {
            this.X = node.GetAttributeValueOrDefault<int>("X", 1);
            this.Y = node.GetAttributeValueOrDefault<int>("Y", 1);
            this.Width = node.GetAttributeValueOrDefault<int>("Width", 1);
            this.Height = node.GetAttributeValueOrDefault<int>("Height", 1);
            this.Angle = node.GetAttributeValueOrDefault<int>("Angle", 0);
            this.ZIndex = node.GetAttributeValueOrDefault<int>("ZIndex", 0);
            this.Opacity = node.GetAttributeValueOrDefault<double>("Opacity", 1);
            this.ShadowDepth = node.GetAttributeValueOrDefault<int>("ShadowDepth", 0);
            this.HorizontalAnchor = node.GetAttributeEnumValueOrDefault<FlexyPageItemAnchor>("HorizontalAnchor", FlexyPageItemAnchor.Center);
            this.VerticalAnchor = node.GetAttributeEnumValueOrDefault<FlexyPageItemAnchor>("VerticalAnchor", FlexyPageItemAnchor.Center);
            this.CanMoveAndResize = node.GetAttributeValueOrDefault<bool>("CanMoveAndResize", true);
            this.CanDelete = node.GetAttributeValueOrDefault<bool>("CanDelete", true);
            this.IsHitTestVisible = node.GetAttributeValueOrDefault<bool>("IsHitTestVisible", true);

            this.LoadAttributes(node);
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The auto-properties here do not
        /// call it themselves.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
