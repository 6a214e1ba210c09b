/*
 * Ties a license file to this machine. A machine id chosen by version, prefixed with the company,
 * goes through native GetCustCode to give a customer code, and native IsValidCode checks the
 * stored registration code against it, giving a non-negative value when valid. Codes are stored at
 * the path as an XML-serialized LicenseInfo. Register builds a code from the customer code and a
 * number, writes it, then rereads the activation.
 */
using System;
using System.Text;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;

namespace ValnoRa.Common.Activation
{
	public sealed class LicenseActivator
	{
		/// <summary>
		/// Highest machine-id version; the parameterless GetActivation and GetCustomerCode use 3.
		/// </summary>
		public const int MaxAlgorithm = 3;
		[DllImport("ValnoRa.Licensing.dll", EntryPoint="GetCustCode", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall) ]
		static extern string GetCustCode(ref string custCode);

		[DllImport("ValnoRa.Licensing.dll", EntryPoint="IsValidCode", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		static extern int IsValidCode(ref string custCode, ref string prodCode, ref string actCode);

		[DllImport("kernel32.dll")]
		static extern long GetVolumeInformation(
			string PathName, 
			StringBuilder VolumeNameBuffer, 
			UInt32 VolumeNameSize,
			ref UInt32 VolumeSerialNumber, 
			ref UInt32 MaximumComponentLength,
			ref UInt32 FileSystemFlags, 
			StringBuilder FileSystemNameBuffer, 
			UInt32 FileSystemNameSize);

		private string path		= null;
		private string company	= null;
		private string product	= null;

		public LicenseActivator( string path, string company, string product )
		{
			this.path		= path;
			this.company	= company;
			this.product	= product;
		}

		private string GetVolumeSerial()
		{
			UInt32 serNum     = 0;
			UInt32 maxCompLen = 0;
			StringBuilder VolLabel = new StringBuilder( 256 );  // Label
			UInt32 VolFlags   = new UInt32();
			StringBuilder FSysName = new StringBuilder( 256 );  // File system name

			// The serial is read from the drive holding the license file.
			string drive = Path.GetPathRoot( path );

			GetVolumeInformation( drive,
				VolLabel, ( UInt32 )VolLabel.Capacity,
				ref serNum, ref maxCompLen, ref VolFlags,
				FSysName, ( UInt32 )FSysName.Capacity );

			// The API result is not checked; if the call fails, serNum stays 0 and "0" is
			// returned.
			return Convert.ToString( serNum );
		}

		private string GetMachineId( int version )
		{
			// Version 3 uses the Windows code when valid, else the volume serial; version 2 uses
			// the volume serial; others use the WMI physical media serial, the volume serial if
			// WMI throws, or empty when no media is returned.
			if ( version == 3 )
			{
				String win = CommonHelper.GetWindowsCode();
				if ( CommonHelper.IsValidString( win ) ) return win;
				return GetVolumeSerial();
			}
			else if ( version == 2 )
			{
				return GetVolumeSerial();
			}
			else
			{
				try
				{
					SelectQuery selectQuery = new SelectQuery( "select * from Win32_PhysicalMedia" );
					ManagementObjectSearcher searcher = new ManagementObjectSearcher( selectQuery );
					foreach ( ManagementObject wmi in searcher.Get())
					{
						// Only the first media object returned is used.
						return Convert.ToString( wmi["SerialNumber"] );
					}
				}
				catch
				{
					return GetVolumeSerial();
				}
				return String.Empty;
			}
		}

		private string ConvertToCode( string str )
		{
			str = str.ToUpper();
			if ( str.Length > 16 ) str = str.Substring( 0, 16 );
			return str;
		}

		public string GetCustomerCode()
		{
			return this.GetCustomerCode( 3 );
		}

		public string GetCustomerCode( int version )
		{
			string machineString = this.GetMachineString( version );
			return ConvertToCode( GetCustCode( ref machineString ) );
		}

		public string GetActivationCode()
		{
			// A missing file, an unreadable file or an object of another type all yield an empty
			// string.
			if ( File.Exists( path ) )
			{
				try
				{
					LicenseInfo info = SerializationHelper.DeserializeFromXmlFile( typeof( LicenseInfo ), path ) as LicenseInfo;
					if ( info != null ) return info.RegistrationCode;
				}
				catch
				{
				}
			}

			return String.Empty;
		}

		public int GetActivation()
		{
			return this.GetActivation( 3 );
		}

		public int GetActivation( int version )
		{
			string actCode = this.GetActivationCode();

			if ( CommonHelper.IsValidString( actCode ) )
			{
				string custCode = this.GetCustomerCode( version );
				return IsValidCode( ref custCode, ref product, ref actCode );
			}
			else
			{
				return -1;
			}
		}

		private string GetMachineString( int version )
		{
			return company + "." + GetMachineId( version );
		}

		public int Activate( string registrationCode )
		{
			LicenseInfo info			= new LicenseInfo();
			info.RegistrationCode	= registrationCode;
			// This overwrites any existing file, and the new code is checked with version 3.
			CommonHelper.SerializeToXmlFile( info, path );

			return this.GetActivation();
		}

		private string GetActivationCode( string product, int number )
		{
			// The code is 8 chars from GetCustCode over customer code plus product, then the
			// number in hex padded to 4, uppercased, then 4 chars of GetCustCode over those 12;
			// for example, number 5 gives "0005" and a 16-char code.
			String clientCode          = GetCustomerCode() + product;

			string customerCode			= ConvertToCode( GetCustCode( ref clientCode ) );
			string part1					= customerCode.Substring( 0, 8 );
			string value					= Convert.ToString( number, 16 );
			string part2					= value.PadLeft( 4, '0' );
			
			string code						= part1 + part2;
			code									= code.ToUpper();
			
			string part3					= GetCustCode( ref code );
			part3									= part3.Substring( 0, 4 );
			return                          code + part3;
		}

		public int Register( string product, int number )
		{
			String code		= this.GetActivationCode( product, number );
			return this.Activate( code );
		}
	}

	public sealed class LicenseInfo
	{
		public string RegistrationCode = String.Empty;
	}
}
