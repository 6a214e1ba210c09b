/*
 * Persistent rectangle given by X, Y, Width and Height that belongs to one GraphicForeground
 * through an XPO association. Its properties carry no DomainField or Exportable attributes, so
 * they hold no editor or export metadata of their own.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	public class GraphicForegroundImagePosition : DomainObject
	{
		public GraphicForegroundImagePosition(Session session) : base(session)
		{
		}

		[Association]
		public GraphicForeground GraphicForeground
		{
			get { return GetPropertyValue<GraphicForeground>("GraphicForeground"); }
			set { SetPropertyValue<GraphicForeground>("GraphicForeground", value); }
		}

		public int Height
		{
			get { return GetPropertyValue<int>("Height"); }
			set { SetPropertyValue<int>("Height", value); }
		}

		public int Width
		{
			get { return GetPropertyValue<int>("Width"); }
			set { SetPropertyValue<int>("Width", value); }
		}

		public int X
		{
			get { return GetPropertyValue<int>("X"); }
			set { SetPropertyValue<int>("X", value); }
		}

		public int Y
		{
			get { return GetPropertyValue<int>("Y"); }
			set { SetPropertyValue<int>("Y", value); }
		}
	}
}
