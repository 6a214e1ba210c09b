/*
 * Works out whether a product is licensed on this machine. It first checks the product's .lic file
 * beside the executable. If that fails, it tries to carry over a license from older product files
 * checked with older algorithms. If neither works, it can show an activation dialog. Around the
 * dialog, the existing license file is backed up to a temp file and then restored or deleted if
 * the user leaves the product unactivated. ChangeLicence deletes the license file and reopens the
 * dialog with the previous result, restoring the file if the dialog is cancelled.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Collections;

namespace ValnoRa.Common.Activation
{
	public sealed class ActivationHelper
	{
		private ActivationHelper()
		{
		}

		/// <summary>
		/// For example, product "X" maps to ValnoRa.X.lic in the startup directory.
		/// </summary>
		private static string GetLicFileByProduct( string product )
		{
			return Path.Combine( Application.StartupPath, "ValnoRa." + product + ".lic" );
		}

		public static ActivationResult GetActivationResult( string product, ArrayList oldProductsToSupport, bool supportsDemo, bool displayForm )
		{
			return GetActivationResult( product, oldProductsToSupport, supportsDemo, displayForm, new ActivationResult( ActivationResultType.NonActivated ) );
		}

		public static ActivationResult GetActivationResult( string product, ArrayList oldProductsToSupport, bool supportsDemo, bool displayForm, ActivationResult prevActivationResult )
		{
			String actFilePath = GetLicFileByProduct( product );
			bool existLicFile = File.Exists( actFilePath );
			LicenseActivator activator = new LicenseActivator( actFilePath, "ValnoRa", product );
			// A negative value means no stored code validates under the current machine-id version
			// 3.
			int value = activator.GetActivation();

			//Verificar si se deben soportar actualizaciones
			if ( value < 0 )
			{
				// The product itself is appended to the caller's list, so its own file is also
				// retried with the older versions.
				if ( oldProductsToSupport == null ) oldProductsToSupport = new ArrayList();
				oldProductsToSupport.Add( product );
			
				foreach ( string oldProduct in oldProductsToSupport )
				{
					String oldActFilePath = GetLicFileByProduct( oldProduct );
					LicenseActivator oldActivator = new LicenseActivator( oldActFilePath, "ValnoRa", oldProduct );

					// Versions are tried from 3 down to 1, and the first non-negative value is
					// re-registered under the current product and version 3.
					for ( int i = LicenseActivator.MaxAlgorithm; i > 0 ; i-- )
					{
						value = oldActivator.GetActivation( i );
						if ( value >= 0 )
						{
							value = activator.Register( product, value );
							// When the old file is the product's own file, Register has just
							// rewritten it, so it must not be deleted; the path comparison ignores
							// case.
							if ( string.Compare( oldActFilePath, actFilePath, true ) == 0 ) break;
							CommonHelper.ForceDeleteFile( oldActFilePath );
							break;
						}
					}

					if ( value >= 0 ) break;
				}
			}

			if ( value >= 0 )
			{
				return new ActivationResult( ActivationResultType.Activated, value, activator.GetCustomerCode(), activator.GetActivationCode() );
			}
			else
			{
				if ( displayForm )
				{
					// The temp copy holds the license as it was, so a cancelled dialog leaves the
					// file unchanged.
					string tempFileName = Path.GetTempFileName();
					try
					{
						if ( existLicFile )
						{
							File.Copy( actFilePath, tempFileName, true );
						}

						// Si demo no esta soportado para el producto solo mostrar el mensaje
						bool demo = false;

						if ( supportsDemo )
						{
							// Demo is offered only when no .lic file of any product exists in the
							// startup directory.
							string[] files = Directory.GetFiles( Application.StartupPath, "*.lic" );
							demo = files.Length == 0;
						}

						ActivationResult result;
						using ( FormActivation activation = new FormActivation( activator, demo, prevActivationResult ) )
						{
							activation.TopMost = true;
							activation.ShowDialog();
							// A dialog that ends unactivated may have written a file, so the
							// backup is restored or the new file removed.
							if ( activation.ActivationResult.NonActivated )
							{
								if ( existLicFile )
								{
									File.Copy( tempFileName, actFilePath, true );
								}
								else
								{
									CommonHelper.ForceDeleteFile( actFilePath );
								}
							}
							result = activation.ActivationResult;
						}

						return result;
					}
					finally
					{
						CommonHelper.ForceDeleteFile( tempFileName );
					}
				}
				else
				{
					return new ActivationResult( ActivationResultType.NonActivated );
				}
			}
		}

		public static void ChangeLicence( string product )
		{
			String tempActivationFile = Path.GetTempFileName();
			try
			{
				// The current state is read before deletion so the dialog can show it.
				ActivationResult r = ActivationHelper.GetActivationResult( product, null, false, false );

				String actFilePath = GetLicFileByProduct( product );

				bool existLicFile = File.Exists( actFilePath );
				if ( existLicFile )
				{
					File.Copy( actFilePath, tempActivationFile, true );
				}

				// With the file gone, the next call finds no code and always reaches the dialog.
				CommonHelper.ForceDeleteFile( actFilePath );

				ActivationResult result = ActivationHelper.GetActivationResult( product, null, false, true, r );

				if ( result.NonActivated && existLicFile )
				{
					File.Copy( tempActivationFile, actFilePath, true );
				}
			}
			finally
			{
				CommonHelper.ForceDeleteFile( tempActivationFile );
			}
		}
	}
}
