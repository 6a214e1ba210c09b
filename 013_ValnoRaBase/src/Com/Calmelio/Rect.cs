/*
 * Wraps a RectangleF built from left, top, right and bottom edges, and refuses a zero or negative
 * width or height. It parses and prints the rect(l, t, r, b) text form, compares by the underlying
 * rectangle, and provides scaling, offsetting and aspect-preserving fitting. The Px helpers treat
 * coordinates as centimetres and convert them to pixels at a given dpi.
 */
using System;
using System.Drawing;

namespace Com.Calmelio
{
	public class Rect
	{
		private RectangleF _rect;

		public Rect(float x1, float y1, float x2, float y2)
		{
			_rect = GetRectangleF(x1, y1, x2, y2);
		}

		/// <summary>
		/// Expects rect( followed by four comma-separated invariant-culture numbers and a closing
		/// parenthesis: rect(1,2,5,4) gives left 1, top 2, width 4, height 2.
		/// </summary>
		public Rect(string str)
		{
			var ci = new System.Globalization.CultureInfo("");
			string[] arr;
			float[] n = new float[4];
			if (!str.StartsWith("rect(") || (!str.EndsWith(")")))
				throw new ApplicationException("Errore nel parsing: '" + str + "' non è un rect valido.");
			str = str.Substring(5);
			str = str.Substring(0, str.Length - 1);
			arr = str.Split(new char[] { ',' });
			if (arr.Length != 4)
				throw new ApplicationException("Errore nel parsing: '" + str + "' non è un rect valido.");
			for (int i = 0; i < 4; i++)
			{
				n[i] = float.Parse(arr[i], ci);
			}
			_rect = GetRectangleF(n[0], n[1], n[2], n[3]);
		}

		public float Bottom
		{
			get { return _rect.Bottom; }
		}

		public float Height
		{
			get { return _rect.Height; }
		}

		public float Left
		{
			get { return _rect.Left; }
		}

		public RectangleF Rectangle
		{
			get { return _rect; }
		}

		public float Right
		{
			get { return _rect.Right; }
		}

		public float Top
		{
			get { return _rect.Top; }
		}

		public float Width
		{
			get { return _rect.Width; }
		}

		public static bool operator !=(Rect a, Rect b)
		{
			return a._rect != b._rect;
		}

		/// <summary>
		/// Each edge is scaled and rounded separately, so rect(1,1,3,3) * 1.5 gives rect(2,2,4,4)
		/// with midpoint rounding to even. A factor that collapses width or height to zero or less
		/// throws.
		/// </summary>
		public static Rect operator *(Rect rect, float mul)
		{
			return new Rect((float)Math.Round(rect.Left * mul), (float)Math.Round(rect.Top * mul),
				(float)Math.Round(rect.Right * mul), (float)Math.Round(rect.Bottom * mul));
		}

		public static Rect operator +(Rect rect, SizeF offset)
		{
			return new Rect(rect.Left + offset.Width, rect.Top + offset.Height,
				rect.Right + offset.Width, rect.Bottom + offset.Height);
		}

		public static bool operator ==(Rect a, Rect b)
		{
			return a._rect == b._rect;
		}

		public override bool Equals(object a)
		{
			Rect b = (Rect)a;
			return (b._rect == this._rect);
		}

		/// <summary>
		/// Returns this rect's aspect ratio fitted inside outer and centred. It first tries full
		/// height; if the width that would need exceeds outer's width, it uses full width instead.
		/// For a 4x2 rect in outer (0,0,10,10), the full-height width of 20 is too wide, so h = 5
		/// and the offset is Math.Round(2.5) = 2, giving rect(0,2,10,7).
		/// </summary>
		public Rect fitIn(Rect outer)
		{
			float w = (float)Math.Round(outer.Height / Height * Width);
			float h, ofs;
			if (w <= outer.Width)
			{
				ofs = (float)Math.Round((outer.Width - w) / 2);
				return new Rect(outer.Left + ofs, outer.Top, outer.Left + ofs + w, outer.Bottom);
			}
			else
			{
				h = (float)Math.Round(outer.Width / Width * Height);
				ofs = (float)Math.Round((outer.Height - h) / 2);
				return new Rect(outer.Left, outer.Top + ofs, outer.Right, outer.Top + ofs + h);
			}
		}

		public override int GetHashCode()
		{
			return _rect.GetHashCode();
		}

		/// <summary>
		/// Divides by 2.54 centimetres per inch and multiplies by dpi: a height of 5.08 at 300 dpi
		/// gives 600.
		/// </summary>
		public float PxHeight(float dpi)
		{
			return _rect.Height / 2.54f * dpi;
		}

		public Rect PxRect(float dpi)
		{
			return new Rect(_rect.Left / 2.54f * dpi, _rect.Top / 2.54f * dpi,
				_rect.Right / 2.54f * dpi, _rect.Bottom / 2.54f * dpi);
		}

		public float PxWidth(float dpi)
		{
			return _rect.Width / 2.54f * dpi;
		}

		/// <summary>
		/// Uses the current culture and default float formatting, so its output may not parse back.
		/// The overload that takes a format provider is the one used for saving.
		/// </summary>
		public override string ToString()
		{
			return string.Format("rect({0}, {1}, {2}, {3})", _rect.Left, _rect.Top, _rect.Right, _rect.Bottom);
		}

		/// <summary>
		/// F gives two decimals, so with the invariant culture the output is rect(1.00, 2.00, 5.00,
		/// 4.00).
		/// </summary>
		public string ToString(IFormatProvider format)
		{
			return string.Format(format, "rect({0:F}, {1:F}, {2:F}, {3:F})", _rect.Left, _rect.Top, _rect.Right, _rect.Bottom);
		}

		/// <summary>
		/// Takes corner coordinates and turns them into a width and height, so x2 must be greater
		/// than x1 and y2 greater than y1.
		/// </summary>
		private static RectangleF GetRectangleF(float x1, float y1, float x2, float y2)
		{
			RectangleF res = new RectangleF(x1, y1, x2 - x1, y2 - y1);
			if (res.Width <= 0 || res.Height <= 0)
				throw new ApplicationException("Errore nel parsing: contiene un rettangolo con dimensioni non valide.");
			return res;
		}
	}
}
