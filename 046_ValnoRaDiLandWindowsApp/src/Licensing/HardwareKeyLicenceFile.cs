/*
 * Stores a list of codes in a file as one comma-joined string. The string is encrypted with
 * TripleDES in ECB mode, using the MD5 hash of a fixed passphrase as the key, and saved as Base64.
 * The constructor loads the file at once; callers then edit Codes and call Save to write it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.WindowsApp.Licensing
{
	public class HardwareKeyLicenceFile
	{
		private readonly string path;

		public HardwareKeyLicenceFile(string path)
		{
			this.path = path;
			// The list must exist before LoadCodes runs, because LoadCodes clears and fills it.
			Codes = new List<string>();
			LoadCodes();
		}

		public List<string> Codes { get; private set; }

		public void Save()
		{
			// Duplicates are dropped only in the file; Codes itself keeps them until it is
			// reloaded.
			var serializedParams = string.Join(",", this.Codes.Distinct());
			serializedParams = EncryptString(serializedParams, "<hardware-key-passphrase>");
			if (File.Exists(this.path))
			{
				File.Delete(this.path);
			}
			File.WriteAllText(this.path, serializedParams);
		}

		private string DecryptString(string message, string passphrase)
		{
			var result = Encoding.UTF8;
			var md5 = new MD5CryptoServiceProvider();
			try
			{
				// MD5 produces 16 bytes, which TripleDES accepts as a two-part key.
				var hash = md5.ComputeHash(result.GetBytes(passphrase));
				var tdes = new TripleDESCryptoServiceProvider
				           	{Key = hash, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7};
				try
				{
					var convert = Convert.FromBase64String(message);
					try
					{
						var transforma = tdes.CreateDecryptor();
						// Invalid Base64, a wrong key or bad padding throws here; LoadCodes
						// catches the exception.
						return result.GetString(transforma.TransformFinalBlock(convert, 0, convert.Length));
					}
					finally
					{
						// Key material is cleared in this inner finally before the outer blocks
						// dispose the objects.
						tdes.Clear();
						md5.Clear();
					}
				}
				finally
				{
					tdes.Dispose();
				}
			}
			finally
			{
				md5.Dispose();
			}
		}

		private string EncryptString(string message, string passphrase)
		{
			var result = Encoding.UTF8;
			var md5 = new MD5CryptoServiceProvider();
			try
			{
				var hash = md5.ComputeHash(result.GetBytes(passphrase));
				var tdes = new TripleDESCryptoServiceProvider
				           	{Key = hash, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7};
				try
				{
					var bytes = result.GetBytes(message);
					try
					{
						var transforma = tdes.CreateEncryptor();
						// Base64 keeps the encrypted bytes writable as text.
						return Convert.ToBase64String(transforma.TransformFinalBlock(bytes, 0, bytes.Length));
					}
					finally
					{
						tdes.Clear();
						md5.Clear();
					}
				}
				finally
				{
					tdes.Dispose();
				}
			}
			finally
			{
				md5.Dispose();
			}
		}

		private void LoadCodes()
		{
			Codes.Clear();
			try
			{
				if (File.Exists(this.path))
				{
					var serializedParams = File.ReadAllText(this.path);
					serializedParams = DecryptString(serializedParams, "<hardware-key-passphrase>");
					// Split keeps empty entries, so a saved empty list reloads as a single empty
					// string.
					Codes.AddRange(serializedParams.Split(','));
				}
			}
			catch (Exception ex)
			{
				// Codes is filled only after decryption succeeds, so any failure leaves it empty.
				LogManager.GetLogger(this).Error(ex);
			}
		}
	}
}
