// Stand-in for the SumUp payment SDK (a payment service, not to be had): the callback a card
// payment asks for a signature, and the signature it would hand back.
using System.Threading.Tasks;

namespace SumUp.Sdk.Api.TransactionGateway.Dto
{
	public class TransactionSignature
	{
	}
}

namespace SumUp.Sdk.Api.Emv
{
	using SumUp.Sdk.Api.TransactionGateway.Dto;

	public interface IEmvPaymentSignatureCallback
	{
		Task<TransactionSignature> GetSignature();
	}
}
