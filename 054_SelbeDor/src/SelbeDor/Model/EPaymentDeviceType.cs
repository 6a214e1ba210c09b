/*
 * Names the kinds of payment device, with None marking that no device applies.
 */
namespace SelbeDor.Model {
    public enum EPaymentDeviceType {
        CB,
        CoinAcceptor,
        Note,
        CoinChanger,
        Sms,
        PrepaidCard,
        PinCode,
        None
    }
}
