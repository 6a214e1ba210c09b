using System.Threading.Tasks;
using System.Threading;
using SumUp.Sdk.Api.TransactionGateway.Dto;
using SumUp.Sdk.Api.Emv;

namespace SumUpPayment
{
    public class PaymentSignatureCallback : IEmvPaymentSignatureCallback
    {
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Pass the source the running payment observes, or cancelling it here does nothing.
        /// </summary>
        public PaymentSignatureCallback(CancellationTokenSource cancellationTokenSource)
        {
            this.cancellationTokenSource = cancellationTokenSource;
        }

        public async Task<TransactionSignature> GetSignature()
        {
            // So we don't have to manage the signature capture which may include connecting to a printer or something similar.
            cancellationTokenSource.Cancel();
            // Null means no signature is captured; the cancelled token source is what ends the
            // payment.
            return null;
        }
    }
}
