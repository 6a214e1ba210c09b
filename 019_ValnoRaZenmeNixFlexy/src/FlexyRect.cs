/*
 * Holds an integer rectangle built from ints, doubles, a WPF Rect or a pipe-separated string, and
 * converts it back to that string or to a Rect. ToString and the string constructor use the same
 * X, Y, Width, Height order, so a value round-trips.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy.Calendars;
using System.Windows.Controls;
using ValnoRa.ZenmeNix.Flexy.Controls;

namespace ValnoRa.ZenmeNix.Flexy
{
	public struct FlexyRect
	{
		public FlexyRect(int x, int y, int width, int height)
			: this()
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}

		/// <summary>
		/// Like the Rect form, the fractions are dropped toward zero.
		/// </summary>
		public FlexyRect(double x, double y, double width, double height)
			: this((int) x, (int) y, (int) width, (int) height)
		{
		}

		/// <summary>
		/// Each field is cast on its own, so 1.9 becomes 1 and -1.9 becomes -1.
		/// </summary>
		public FlexyRect(Rect rect)
			: this()
		{
			  X = (int) rect.X;
			  Y = (int) rect.Y;
			  Width = (int) rect.Width;
			  Height = (int) rect.Height;
		}

		private const char Separator = '|';

		public FlexyRect(string value)
			: this()
		{
			// The string must follow the ToString layout, so "10|20|300|40" gives X 10, Y 20,
			// Width 300, Height 40. Fewer than four parts throws, and any extra parts are ignored.
			var parts = value.Split(new[] {Separator});
		  X = XmlConvert.ToInt32(parts[0]);
		  Y = XmlConvert.ToInt32(parts[1]);
		  Width = XmlConvert.ToInt32(parts[2]);
		  Height = XmlConvert.ToInt32(parts[3]);
		}

		public int Height { get; set; }

		public int Width { get; set; }

		public int X { get; set; }

		public int Y { get; set; }

		/// <summary>
		/// Positive values move each side inward, so Inflate(5,5,5,5) on 0|0|100|50 gives
		/// 5|5|90|40. Each value is truncated to int separately.
		/// </summary>
		public void Inflate(double left, double top, double right, double bottom)
		{
			X += (int) left;
			Width -= (int) left;
			Width -= (int) right;
			Y += (int) top;
			Height -= (int) top;
			Height -= (int) bottom;
		}

		public override string ToString()
		{
			return String.Join(Separator.ToString(),
										new[]
										  {
										    XmlConvert.ToString(X),
										    XmlConvert.ToString(Y),
										    XmlConvert.ToString(Width),
										    XmlConvert.ToString(Height)
										  });
		}

		public Rect ToWindowsRect()
		{
			return new Rect(X, Y, Width, Height);
		}
	}
}
