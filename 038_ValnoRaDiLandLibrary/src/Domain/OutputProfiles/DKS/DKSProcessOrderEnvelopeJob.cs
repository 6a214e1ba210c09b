using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DKS
{
	/// <summary>
	/// Writes the composed pages of the envelope into a folder named after the envelope number,
	/// one file for each copy.
	/// </summary>
	class DKSProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
	{
		public DKSProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
			: base(orderEnvelopeKey, destinationDirectory)
		{
		}

		protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
		{
			DirectoryInfoEx orderDirectory = directory.GetChildDirectory(orderEnvelope.Number);
			foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
			{
				foreach (OrderPage orderPage in orderLine.Pages)
				{
					CheckStatus();
					FileInfoEx pageFile = orderPage.Compose();
					for (int i = 0; i < orderPage.Quantity; i++)
						pageFile.CopyTo(orderDirectory.GetUniqueChildFile(pageFile.Name).FullName, true);
				}
			}
		}
	}
}
