/*
 * A persistent output profile for Noritsu-family minilabs, stored in its parent's table. The
 * Dialect custom property picks the default name and destination folder and the envelope number
 * width. GenerateChannels reads a tab-separated channel export and creates one fixed-size channel
 * per row that names a paper. Orders are processed by a Noritsu-specific envelope job that writes
 * into the destination directory.
 */
using System;
using System.IO;
using DevExpress.Xpo;

using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Noritsu
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	[CreableType("Noritsu")]
	public class NoritsuOutputProfile : MinilabOutputProfile
	{
		#region Constructors

		public NoritsuOutputProfile(Session session)
			: base(session)
		{
		}

		/// <summary>
		/// The dialect has to be set before SetUpParameters, which picks the name and destination
		/// from it.
		/// </summary>
		public NoritsuOutputProfile(Session session, NoritsuOutputProfileDialect dialect)
			: base(session)
		{
			Dialect = dialect;
			SetUpParameters();
		}
		#endregion

		[NonPersistent]
		[Exportable]
		public NoritsuOutputProfileDialect Dialect
		{
			get
			{
				// When no value is stored, the dialect defaults to NoritsuTenbyten.
				return GetCustomPropertyValue("Dialect", NoritsuOutputProfileDialect.NoritsuTenbyten);
			}
			set
			{
				SetCustomPropertyValue("Dialect", value);
			}
		}

		/// <summary>
		/// il template deve contenere esclusivamente token che vengono sostituiti dal software (ORDERDATE, ORDERBARCODE, ecc) e nomi di directory
		/// </summary>
		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_OutputProfiles_Folder_DirectoryTemplate", DomainFieldType.String)]
		public string DirectoryTemplate
		{
			get
			{
				return GetCustomPropertyValue<string>("DirectoryTemplate");
			}
			set
			{
				SetCustomPropertyValue("DirectoryTemplate", value);
			}
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			// This applies the defaults of whatever dialect is current, which is NoritsuTenbyten
			// when none has been set.
			SetUpParameters();
		}

		public override void GenerateChannels(FileInfoEx file)
		{
			int i = 0;
			// Column 6 holds the size by default; the first line names the exporting device, and
			// the QSS-32_33 and ESL headers move the size to column 8.
			int measureFormatIndex = 6;
			using (System.IO.StreamReader sr = new System.IO.StreamReader(file.FullName))
			{
				string line = null;

				do
				{
					line = sr.ReadLine();
					if (i == 0 && line != null)
					{
						// la testata dei file è il nome dell'apparecchio che li ha esportati
						if (line.StartsWith("QSS-32_33"))
						{
							// SX500/510 e SX700
							measureFormatIndex = 8;
						}
						else if (line.StartsWith("ESL"))
						{
							// Surelab SX800
							measureFormatIndex = 8;
						}
					}
					i++;

					// The counter is raised before this test, so the first two lines (the header
					// and the line after it) are skipped and rows start at the third line.
					if ((line != null) && (i > 2))
					{
						string[] separator = new string[] { "\t" };

						try
						{
							string[] lines = line.Split(separator, StringSplitOptions.None);
							string channel = lines[0];
							string paperName = lines[1].Trim();
							if (!string.IsNullOrEmpty(paperName) && lines.Length > measureFormatIndex)
							{
								string measures = lines[measureFormatIndex];
								string[] sizes;
								string[] splitterSeparator = new string[] { "/" };
								string[] measureSplit = measures.Split(splitterSeparator, StringSplitOptions.None);
								string measureToSplit = measures;
								// With three slash-separated sizes, such as "20cmx30cm /
								// 11inx17in/12inx18in", only "20cmx30cm" is used. With two, such
								// as "20x30/43.5x26", the whole text is split on "x" into "20",
								// "30/43.5" and "26", and GetMeasure still reads 20 and 30.
								if (measureSplit.Length == 3)
								{
									//#0005898: SX700/800 - Generazione automatica annullata, formato 20x30/43.5x26 cm - File di configurazione <DESCRIZIONE>
									//se le misure sono 20cmx30cm / 11inx17in/12inx18in prendiamo la parte iniziale:  20x30
									measureToSplit = measureSplit[0];
								}

								sizes = measureToSplit.Split(new string[] { "x" }, StringSplitOptions.None);
								int height = GetMeasure(sizes[0]);
								int width = GetMeasure(sizes[1]);

								// The first number becomes both the min and max height and the
								// second both the min and max width; the channel is fixed-size,
								// and only the glossy channel code is filled.
								GenerateChannel(paperName, session => new NoritsuOutputProfileChannel(session, channel, string.Empty, false, height, height, width, width));
							}
						}
						catch (Exception ex)
						{
							// A malformed row, such as a size with no digits or a missing "x", is
							// logged and skipped without stopping the rest of the file.
							LogManager.GenericLogger.Error(ex);
						}
					}
				} while (line != null);
			}
		}

		public override string GetCustomFields()
		{
			// Destination can be edited only when the profile does not support order transfer.
			string destinationField = (SupportsOrderTransfer ? string.Empty : "Destination,");
			return MinilabTransferOrderFields + destinationField + "PrintOrderSeparatorPages+PrintOrderSeparatorPagesMinQuantity,CanReduceImages+CanEnlargeImages,FillImageBehaviour+FitImageBehaviour,DirectoryTemplate,BackPrint1+BackPrint2,MaximumPrintsPerPhisicalOrder";
		}

		public override string GetFileFilterForChannelsGeneration()
		{
			return "ch_data.csv|*.csv";
		}

		public override Type GetOutputProfileChannelType()
		{
			return typeof(NoritsuOutputProfileChannel);
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
		{
			return new NoritsuProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
		}

		protected override string FormatEnvelopeNumber(int candidateNumber)
		{
			int maxDigits = 7;
			// Envelope numbers get 7 digits, or 8 for the SureLab OrderController dialect.
			if (Dialect == NoritsuOutputProfileDialect.SurelabOrderController)
			{
				maxDigits = 8;
			}
			return FormatEnvelopeNumberByMaxDigits(candidateNumber, maxDigits);
		}

		/// <summary>
		/// Reads the leading digits after trimming: "20cm" gives 20 and "43.5" gives 43. With no
		/// leading digit the empty substring makes Convert.ToInt32 throw.
		/// </summary>
		private int GetMeasure(string measure)
		{
			int i = 0;
			measure = measure.Trim();
			foreach (char c in measure)
			{
				if (Char.IsDigit(c))
				{
					i++;
				}
				else
				{
					break;
				}
			}

			return Convert.ToInt32(measure.Substring(0, i));
		}

		private void SetUpParameters()
		{
			switch(Dialect)
			{
				case (NoritsuOutputProfileDialect.NoritsuTenbyten):
					Name = "Noritsu";
					Destination = Path.Combine(PathUtils.SystemDriveRoot, "Noritsu");
					break;

				case(NoritsuOutputProfileDialect.SurelabOrderController):
					Name = "SureLab OrderController";
					Destination = Path.Combine(PathUtils.SystemDriveRoot, "SureLab");
					break;

				default:
					break;
			}
		}
	}
}
