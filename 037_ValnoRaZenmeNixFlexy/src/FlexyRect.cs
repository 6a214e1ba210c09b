/*
 * Integer rectangle used for page areas. It is saved as the string "X|Y|Width|Height" through
 * XmlConvert and converts to and from WPF Rect.
 */
using System;
using System.Windows.Media.Animation;
using System.Xml;

namespace ValnoRa.ZenmeNix.Flexy
{
   public struct FlexyRect
   {
      private const char Separator = '|';

      public FlexyRect(int x, int y, int width, int height)
         : this()
      {
         X = x;
         Y = y;
         Width = width;
         Height = height;
      }

      public FlexyRect(System.Windows.Rect rect)
         : this()
      {
         // Casts truncate toward zero, so 10.9 becomes 10.
         X = (int)rect.X;
         Y = (int)rect.Y;
         Width = (int)rect.Width;
         Height = (int)rect.Height;
      }

      public FlexyRect(string value)
         : this()
      {
         // Expects four integers separated by '|', the form ToString writes, such as
         // "0|0|800|600".
         var tokens = value.Split(Separator);
         X = XmlConvert.ToInt32(tokens[0]);
         Y = XmlConvert.ToInt32(tokens[1]);
         Width = XmlConvert.ToInt32(tokens[2]);
         Height = XmlConvert.ToInt32(tokens[3]);
      }

      public int Height { get; set; }
      public int Width { get; set; }
      public int X { get; set; }
      public int Y { get; set; }

      /// <summary>
      /// Positive values shrink the rect inward from each side. For example, left 10 on X=0,
      /// Width=100 gives X=10, Width=90.
      /// </summary>
      public void Inflate(double left, double top, double right, double bottom)
      {
         X += (int)left;
         Width -= (int)left;
         Width -= (int)right;
         Y += (int)top;
         Height -= (int)top;
         Height -= (int)bottom;
      }

      public override string ToString()
      {
         return string.Join(Separator.ToString(), XmlConvert.ToString(X), XmlConvert.ToString(Y), XmlConvert.ToString(Width), XmlConvert.ToString(Height));
      }

      public System.Windows.Rect ToWindowsRect()
      {
         return new System.Windows.Rect(X, Y, Width, Height);
      }
   }
}
