using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace ValnoRa.Common
{
	/// <summary>
	/// Static helpers shared by the libraries: strings, files, sizes and garbage collection.
	/// </summary>
	public static partial class CommonHelper
	{
		public static bool IsValidString(this string str)
		{
			return str != null && str.Trim().Length > 0;
		}

		/// <summary>
		/// The Windows product id of this machine, or null where the registry has none.
		/// </summary>
		public static string GetWindowsCode()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
			{
				return key == null ? null : key.GetValue("ProductId") as string;
			}
		}

		/// <summary>
		/// Clears the attributes (read-only included) and deletes; a missing or locked file is left
		/// without an error.
		/// </summary>
		public static void ForceDeleteFile(string path)
		{
			if (File.Exists(path))
			{
				try
				{
					File.SetAttributes(path, FileAttributes.Normal);
					File.Delete(path);
				}
				catch
				{
				}
			}
		}

		public static void SerializeToXmlFile(object obj, string path)
		{
			using (StreamWriter writer = new StreamWriter(path))
			{
				new XmlSerializer(obj.GetType()).Serialize(writer, obj);
			}
		}

		public static void CollectGC()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		/// <summary>
		/// The largest size with origSize's ratio that fits in maxSize: 400x300 in 200x200 gives
		/// 200x150.
		/// </summary>
		public static Size GetInnerSize(Size origSize, Size maxSize)
		{
			double origRatio = Convert.ToDouble(origSize.Height) / Convert.ToDouble(origSize.Width);
			double maxRatio = Convert.ToDouble(maxSize.Height) / Convert.ToDouble(maxSize.Width);
			int width = maxSize.Width;
			int height = Convert.ToInt32(width * origRatio);
			if (origRatio > maxRatio)
			{
				height = maxSize.Height;
				width = Convert.ToInt32(height / origRatio);
			}
			return new Size(width, height);
		}

		/// <summary>
		/// The largest rectangle with size's ratio, centred in maxRect.
		/// </summary>
		public static Rectangle GetInnerRect(Rectangle maxRect, Size size)
		{
			Size sz = GetInnerSize(size, maxRect.Size);
			return new Rectangle(
				maxRect.X + (maxRect.Width / 2) - (sz.Width / 2),
				maxRect.Y + (maxRect.Height / 2) - (sz.Height / 2),
				sz.Width, sz.Height);
		}

		/// <summary>
		/// The longer side of origSize fitted into maxSize.
		/// </summary>
		public static int GetMaxSize(Size origSize, Size maxSize)
		{
			Size sz = GetInnerSize(origSize, maxSize);
			return Math.Max(sz.Width, sz.Height);
		}

		/// <summary>
		/// Picks the proportion a variable-size print takes: minSize when size is narrower than
		/// minSize's ratio less validDiff, maxSize when wider than maxSize's ratio plus validDiff,
		/// else size itself. With adjust every size is first turned landscape. An empty maxSize
		/// means no variable size, so size is returned.
		/// </summary>
		public static Size GetVariableSize(Size size, Size minSize, Size maxSize, double validDiff, bool adjust)
		{
			if (adjust)
			{
				size = GetLandscapeSize(size);
				minSize = GetLandscapeSize(minSize);
				maxSize = GetLandscapeSize(maxSize);
			}

			if (maxSize == Size.Empty)
			{
				return size;
			}

			double sizeRatio = Convert.ToDouble(size.Width) / Convert.ToDouble(size.Height);
			double minRatio = Convert.ToDouble(minSize.Width) / Convert.ToDouble(minSize.Height);
			double maxRatio = Convert.ToDouble(maxSize.Width) / Convert.ToDouble(maxSize.Height);

			if (sizeRatio < minRatio - validDiff)
			{
				return minSize;
			}
			if (sizeRatio > maxRatio + validDiff)
			{
				return maxSize;
			}
			return size;
		}

		private static Size GetLandscapeSize(Size size)
		{
			return size.Height > size.Width ? new Size(size.Height, size.Width) : size;
		}
	}
}
