/*
 * Checks 24-character activation codes against a 24-character computer code and an application
 * licence id, and keeps the first code that passes. That stored code then gives the expiration
 * date and which registered features are enabled. Subclasses supply the candidate codes through
 * GetActivationCodes. HasValidLicense must succeed before EnumerateLicensedFeatures is called,
 * because that method reads the stored code directly. Features are registered under bit numbers
 * and are enabled when that bit is set in characters 12–16 of the valid code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Licensing.LicenseProviders;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.WindowsApp.Licensing
{
	public abstract class DiLandLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Maps a 1-based bit number to the features that bit enables; one bit can carry several
		/// features.
		/// </summary>
		readonly IDictionary<int, List<Feature>> codeBasedFeatures = new Dictionary<int, List<Feature>>();
		/// <summary>
		/// Null until HasValidLicense accepts a code; after that it holds the first code that
		/// passed.
		/// </summary>
		private string validActivationCode;

		protected abstract ICollection<string> GetActivationCodes();

		public override DateTime ExpirationDate
		{
			get
			{
				if (validActivationCode != null)
				{
					return GetExpirationDateByActivationCode(validActivationCode);
				}
				return DateTime.MaxValue;
			}
		}

		public override void EnumerateLicensedFeatures(Action<string, object> a)
		{
			// Characters 12..16 are read as a decimal bitmask. For example, "00005" gives k = 5,
			// which sets bits 1 and 3.
			string s = validActivationCode.Substring(12, 5);
			int k = Convert.ToInt32(s);

			foreach (int j in codeBasedFeatures.Keys)
			{
				// Bit j uses the mask 2^(j-1). With j = 3 the mask is 4, and 4 & 5 = 4, so with k
				// = 5 the features of bit 3 are reported.
				int currentJ = Convert.ToInt32(Math.Pow(2, (j - 1)));
				bool _isSet = (currentJ & k) == currentJ;
				if (_isSet)
				{
					foreach (var n in codeBasedFeatures[j])
					{
						a(n.Name, n.Value);
					}
				}
			}
		}

		public override bool HasValidLicense(string applicationLicenseId, string computerCode)
		{
			// Codes are tried in order, and checking stops at the first match.
			foreach (string activationCode in GetActivationCodes())
			{
				if (IsValidActivationCode(activationCode, applicationLicenseId, computerCode))
				{
					validActivationCode = activationCode;
					return true;
				}
				// Each rejected code adds a 100 ms pause before the next one is tried.
				System.Threading.Thread.Sleep(100);
			}

			// On failure, validActivationCode is not changed here.
			return false;
		}

		public void RegisterCodeBasedFeature(int bit, string feature, object value)
		{
			List<Feature> features;
			// The list for a bit is created on first use. Registering the same name twice adds it
			// twice.
			if (!this.codeBasedFeatures.TryGetValue(bit, out features))
			{
				features = new List<Feature>();
				this.codeBasedFeatures.Add(bit, features);
			}

			features.Add(new Feature(feature, value));
		}

		private DateTime GetExpirationDateByActivationCode(string activationCode)
		{
			// Only codes starting with "3" carry an expiry: characters 8..11 are a count of days
			// added to the fixed start date. For example, "0100" adds 100 days.
			if (activationCode.StartsWith("3"))
			{
				var _startDate = new DateTime(2013, 1, 1);
				var _elapsedDays = int.Parse(activationCode.Substring(8, 4));
				return _startDate.AddDays(_elapsedDays);
			}
			return DateTime.MaxValue;
		}

		private bool IsValidActivationCode(string activationCode, string applicationLicenseId, string computerCode)
		{
			// Both strings must be exactly 24 characters long, otherwise the code is rejected.
			if (computerCode.Length == 24 && activationCode != null && activationCode.Length == 24)
			{
				// A code whose hash is on the invalid-code list is rejected before any other
				// check.
				if (StringUtils.HasContent(activationCode) && CommonUtils.GetHashedInvalidActs(Logger).Contains(StringUtils.Hash(activationCode)))
				{
					return false;
				}

				// The first character of the computer code selects its field layout. Characters
				// 1–2 are never read.
				char resultCode = computerCode[0];

				var machineId = string.Empty;
				var hardwareId = string.Empty;
				var availableDays = string.Empty;					// Numero di giorni disponibili da una data specifica
				var reserved = string.Empty;

				// Each layout splits characters 3..23 into fields that total 21 characters, so src
				// below is always 22 characters long. Fields a layout does not use stay empty, and
				// any other leading character rejects the code.
				switch (resultCode)
				{
					case '1': hardwareId = computerCode.Substring(3, 21); break;
					case '2': machineId = computerCode.Substring(3, 11); hardwareId = computerCode.Substring(14, 10); break;
					case '3': machineId = computerCode.Substring(3, 11); hardwareId = computerCode.Substring(14, 6); availableDays = computerCode.Substring(20, 4); break;
					case '4': hardwareId = computerCode.Substring(3, 13); availableDays = computerCode.Substring(16, 8); break;
					case '5': reserved = computerCode.Substring(3, 21); break;
					case '6': hardwareId = computerCode.Substring(3, 21); break;

					default:
						return false;
				}

				// dl is the number of hash digits that must follow the code's first character.
				// Day-based codes use 7, so positions 1..7 are checked and positions 8..11 are
				// left free for the day count.
				var dl = 11;

				if (activationCode.StartsWith("1")) // hardware only key
				{
					// Hardware-only keys replace the day field with zeros of the same length, so
					// the date does not affect the hash.
					availableDays = StringUtils.Repeat("0", availableDays.Length);	// Annullato il concetto di data
				}
				else if (activationCode.StartsWith("2")) // demo key
				{
					// Demo keys zero the hardware id, so the hash does not depend on the hardware.
					hardwareId = StringUtils.Repeat("0", hardwareId.Length);
				}
				else if (activationCode.StartsWith("3")) // Attivazione per giorni
				{
					dl = 7;
					var _expirationDate = GetExpirationDateByActivationCode(activationCode);

					// The expiry is compared against local time.
					if (DateTime.Now > _expirationDate)
						return false;
				}

				var src = string.Concat(resultCode, machineId, hardwareId, availableDays, reserved);
				var tmpact = src + applicationLicenseId;
				var tmphash = StringUtils.HashInDigitsOnly(tmpact, dl);

				// The code must be its own first character followed by the dl-digit hash of src
				// plus the licence id.
				if (activationCode.StartsWith(activationCode[0] + tmphash))
				{
					// The last 7 characters must equal the digit hash of the first 17; letter case
					// is ignored in this comparison.
					var acs = activationCode.Substring(0, 17);
					var sums = activationCode.Substring(17, 7);

					if (StringUtils.HashInDigitsOnly(acs, sums.Length).Equals(sums, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}

			return false;
		}


		private class Feature : NameValue<string, object>
		{
			public Feature(string name, object value) : base(name, value)
			{
			}
		}
	}
}
