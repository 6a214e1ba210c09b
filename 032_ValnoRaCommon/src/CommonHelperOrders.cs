using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using ValnoRa.Base.Imaging.ImageEncryptors;

namespace ValnoRa.Common
{
	/// <summary>
	/// Static helpers for the order libraries: paths, files and folders (sizes in KB), pixels,
	/// colours, rectangles and prices.
	/// </summary>
	public static partial class CommonHelper
	{
		#region Paths and files

		public static string CombinePaths(params string[] paths)
		{
			string result = paths[0];
			for (int i = 1; i < paths.Length; i++)
			{
				result = Path.Combine(result, paths[i]);
			}
			return result;
		}

		public static void CreateDirectoryIfNeed(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		public static bool FileExists(string path)
		{
			return IsValidString(path) && File.Exists(path);
		}

		public static string GetFileContent(string path)
		{
			return File.ReadAllText(path);
		}

		public static void CreateNullFile(string path)
		{
			File.Create(path).Close();
		}

		public static void SetFileNormal(string path)
		{
			File.SetAttributes(path, FileAttributes.Normal);
		}

		/// <summary>
		/// Sets the attributes on every file below the folder.
		/// </summary>
		public static void ApplyFileAttributes(string directory, FileAttributes attributes)
		{
			foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
			{
				File.SetAttributes(file, attributes);
			}
		}

		/// <summary>
		/// A file that can be opened for reading (others may write meanwhile).
		/// </summary>
		public static bool CanCopyFile(string path)
		{
			try
			{
				using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// "c:\a\b.jpg" with "_w" gives "c:\a\b_w.jpg".
		/// </summary>
		public static string AppendSuffixToFileName(string path, string suffix)
		{
			return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + suffix + Path.GetExtension(path));
		}

		public static string AddPrefixToFileName(string path, string prefix)
		{
			return Path.Combine(Path.GetDirectoryName(path), prefix + Path.GetFileName(path));
		}

		/// <summary>
		/// A new unique name with the .tmp extension in the folder; DeleteTempFiles removes them.
		/// </summary>
		public static string GetTempFileName(string directory)
		{
			return Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
		}

		public static void DeleteTempFiles(string directory)
		{
			foreach (string file in Directory.GetFiles(directory, "*.tmp"))
			{
				ForceDeleteFile(file);
			}
		}

		/// <summary>
		/// Creates a new empty folder under the system temp folder.
		/// </summary>
		public static string GetTempDirectory()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		public static bool IsJpeg(string fileName)
		{
			string ext = Path.GetExtension(fileName).ToLower();
			return ext == ".jpg" || ext == ".jpeg";
		}

		public static bool IsXmlFile(string fileName)
		{
			return string.Compare(Path.GetExtension(fileName), ".xml", true) == 0;
		}

		/// <summary>
		/// Characters not allowed in a file name become '_'.
		/// </summary>
		public static string PurgeFileName(string fileName)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				fileName = fileName.Replace(c, '_');
			}
			return fileName;
		}

		/// <summary>
		/// Size of the file in KB.
		/// </summary>
		public static int GetFileSize(string path)
		{
			return Convert.ToInt32(new FileInfo(path).Length / 1024);
		}

		/// <summary>
		/// Size of every file below the folder, in KB.
		/// </summary>
		public static int GetDirectorySize(string path)
		{
			long size = 0;
			foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
			{
				size += new FileInfo(file).Length;
			}
			return Convert.ToInt32(size / 1024);
		}

		/// <summary>
		/// Free space of the drive, in MB.
		/// </summary>
		public static ulong GetDiskFreeSpace(string driveName)
		{
			return Convert.ToUInt64(new DriveInfo(driveName).AvailableFreeSpace / (1024 * 1024));
		}

		/// <summary>
		/// Every folder below path, at any depth.
		/// </summary>
		public static ArrayList GetAllSubDirs(string path)
		{
			return new ArrayList(Directory.GetDirectories(path, "*", SearchOption.AllDirectories));
		}

		/// <summary>
		/// Clears the attributes and deletes the folder with its content; a missing or locked folder
		/// is left without an error.
		/// </summary>
		public static void ForceDeleteDirectory(string path)
		{
			if (Directory.Exists(path))
			{
				try
				{
					ApplyFileAttributes(path, FileAttributes.Normal);
					Directory.Delete(path, true);
				}
				catch
				{
				}
			}
		}

		public static void CopyDirectory(string source, string dest)
		{
			CopyDirectoryFiles(source, dest);
			foreach (string dir in Directory.GetDirectories(source))
			{
				CopyDirectory(dir, Path.Combine(dest, Path.GetFileName(dir)));
			}
		}

		/// <summary>
		/// Copies the files at the top of source, not its subfolders.
		/// </summary>
		public static void CopyDirectoryFiles(string source, string dest)
		{
			CreateDirectoryIfNeed(dest);
			foreach (string file in Directory.GetFiles(source))
			{
				File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
			}
		}

		/// <summary>
		/// Moves the folder; across drives it is copied and then deleted.
		/// </summary>
		public static void MoveDirectory(string source, string dest)
		{
			if (string.Compare(Path.GetPathRoot(Path.GetFullPath(source)), Path.GetPathRoot(Path.GetFullPath(dest)), true) == 0)
			{
				Directory.Move(source, dest);
			}
			else
			{
				CopyDirectory(source, dest);
				ForceDeleteDirectory(source);
			}
		}

		/// <summary>
		/// Renames the [oldName] section header of an INI file.
		/// </summary>
		public static void RenameIniSection(string iniPath, string oldName, string newName)
		{
			string[] lines = File.ReadAllLines(iniPath, Encoding.Default);
			for (int i = 0; i < lines.Length; i++)
			{
				if (string.Compare(lines[i].Trim(), "[" + oldName + "]", true) == 0)
				{
					lines[i] = "[" + newName + "]";
				}
			}
			File.WriteAllLines(iniPath, lines, Encoding.Default);
		}

		private static readonly IImageEncryptor imageEncryptor = new BytesInversionImageEncryptor();

		private static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff", ".gif" };

		/// <summary>
		/// Encrypts the images of the folder and its subfolders; images already encrypted (no
		/// longer readable as images) are left as they are, so the folder can be encrypted again.
		/// </summary>
		public static void EncryptImagesDirectory(string path)
		{
			foreach (string file in GetImageFiles(path))
			{
				byte[] data = File.ReadAllBytes(file);
				if (HasImageSignature(data))
				{
					File.WriteAllBytes(file, imageEncryptor.Encrypt(data));
				}
			}
		}

		/// <summary>
		/// Decrypts the encrypted images of the folder and its subfolders; plain images are left
		/// as they are.
		/// </summary>
		public static void DecryptImagesDirectory(string path)
		{
			foreach (string file in GetImageFiles(path))
			{
				byte[] data = File.ReadAllBytes(file);
				if (!HasImageSignature(data))
				{
					byte[] decrypted = imageEncryptor.Decrypt(data);
					if (HasImageSignature(decrypted))
					{
						File.WriteAllBytes(file, decrypted);
					}
				}
			}
		}

		private static string[] GetImageFiles(string path)
		{
			if (!Directory.Exists(path))
			{
				return new string[0];
			}
			return Array.FindAll(Directory.GetFiles(path, "*", SearchOption.AllDirectories),
				x => Array.IndexOf(imageExtensions, Path.GetExtension(x).ToLower()) >= 0);
		}

		/// <summary>
		/// JPEG, PNG, BMP, TIFF or GIF by the first bytes.
		/// </summary>
		private static bool HasImageSignature(byte[] data)
		{
			if (data.Length < 4)
			{
				return false;
			}
			return (data[0] == 0xFF && data[1] == 0xD8)
				|| (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
				|| (data[0] == 'B' && data[1] == 'M')
				|| (data[0] == 'I' && data[1] == 'I' && data[2] == 42 && data[3] == 0)
				|| (data[0] == 'M' && data[1] == 'M' && data[2] == 0 && data[3] == 42)
				|| (data[0] == 'G' && data[1] == 'I' && data[2] == 'F');
		}

		public static object DeserializeFromXmlFile(Type type, string path)
		{
			return SerializationHelper.DeserializeFromXmlFile(type, path);
		}

		#endregion

		#region Strings and XML

		/// <summary>
		/// Every character that is no letter or digit becomes '_' (an INI key or section name).
		/// </summary>
		public static string PurgeName(string name)
		{
			return PurgeString(name, '_', new char[0]);
		}

		/// <summary>
		/// Every character that is no letter or digit and not one of allowedChars becomes
		/// replacement.
		/// </summary>
		public static string PurgeString(string str, char replacement, char[] allowedChars)
		{
			StringBuilder sb = new StringBuilder(str);
			for (int i = 0; i < sb.Length; i++)
			{
				if (!char.IsLetterOrDigit(sb[i]) && Array.IndexOf(allowedChars, sb[i]) < 0)
				{
					sb[i] = replacement;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The attribute's text, or the default as text (null stays null) when the node lacks it.
		/// </summary>
		public static string GetXmlAttrValueOrDefault(XmlNode node, string name, object defaultValue)
		{
			XmlAttribute attr = node.Attributes[name];
			if (attr != null)
			{
				return attr.Value;
			}
			return defaultValue == null ? null : Convert.ToString(defaultValue);
		}

		public static bool IsInRange(int value, int min, int max)
		{
			return value >= min && value <= max;
		}

		#endregion

		#region Sizes, pixels, rectangles and colours

		/// <summary>
		/// Millimetres at a resolution in pixels: 254 mm at 100 dpi gives 1000.
		/// </summary>
		public static int ConvertToPixel(int dpi, int mm)
		{
			return Convert.ToInt32(mm * dpi / 25.4);
		}

		public static int CalcPixel(int mm, int dpi)
		{
			return ConvertToPixel(dpi, mm);
		}

		public static Size GetInvertedSize(Size size)
		{
			return new Size(size.Height, size.Width);
		}

		/// <summary>
		/// rect, given in a picture of origSize, scaled to the same place in a picture of destSize.
		/// </summary>
		public static Rectangle GetReducedRect(Size origSize, Rectangle rect, Size destSize)
		{
			double sx = Convert.ToDouble(destSize.Width) / origSize.Width;
			double sy = Convert.ToDouble(destSize.Height) / origSize.Height;
			return new Rectangle(Convert.ToInt32(rect.X * sx), Convert.ToInt32(rect.Y * sy),
				Convert.ToInt32(rect.Width * sx), Convert.ToInt32(rect.Height * sy));
		}

		/// <summary>
		/// The smallest rectangle with size's ratio that covers minRect, centred on it.
		/// </summary>
		public static Rectangle GetOuterRect(Rectangle minRect, Size size)
		{
			double ratio = Convert.ToDouble(size.Width) / size.Height;
			int width = minRect.Width;
			int height = Convert.ToInt32(width / ratio);
			if (height < minRect.Height)
			{
				height = minRect.Height;
				width = Convert.ToInt32(height * ratio);
			}
			return new Rectangle(minRect.X + (minRect.Width - width) / 2, minRect.Y + (minRect.Height - height) / 2, width, height);
		}

		/// <summary>
		/// "X,Y,Width,Height".
		/// </summary>
		public static string ConvertRectangleToString(Rectangle rect)
		{
			return string.Format("{0},{1},{2},{3}", rect.X, rect.Y, rect.Width, rect.Height);
		}

		public static Rectangle ConvertStringToRectangle(string str)
		{
			string[] parts = str.Split(',');
			return new Rectangle(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
		}

		public static string ConvertColorToString(Color color)
		{
			return Convert.ToString(color.ToArgb());
		}

		public static Color ConvertStringToColor(string str)
		{
			return Color.FromArgb(int.Parse(str));
		}

		/// <summary>
		/// The known colour of that name, else defaultColor.
		/// </summary>
		public static Color GetKnownColorFromName(string name, Color defaultColor)
		{
			if (IsValidString(name))
			{
				Color color = Color.FromName(name.Trim());
				if (color.IsKnownColor)
				{
					return color;
				}
			}
			return defaultColor;
		}

		/// <summary>
		/// The first of the names that is a known colour, else defaultColor.
		/// </summary>
		public static Color GetFirstKnownColorFromName(Color defaultColor, params string[] names)
		{
			foreach (string name in names)
			{
				Color color = GetKnownColorFromName(name, Color.Empty);
				if (color != Color.Empty)
				{
					return color;
				}
			}
			return defaultColor;
		}

		#endregion

		#region Prices

		public static decimal ConvertCentsToEuro(int cents)
		{
			return cents / 100m;
		}

		public static int ConvertEuroToCents(decimal euro)
		{
			return Convert.ToInt32(decimal.Round(euro * 100m));
		}

		#endregion
	}
}
