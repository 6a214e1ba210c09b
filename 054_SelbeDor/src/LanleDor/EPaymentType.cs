/*
 * Payment kinds as bit values: CASH equals COINS plus NOTES, and ALL sets sixteen bits.
 */
namespace LanleDor
{
    public enum EPaymentType
    {
        NOT_DEFINED = -1,
        NONE = 0,
        COINS = 1,
        NOTES = 2,
        CASH = 3,
        CB = 4,
        SMS = 8,
        PREPAID = 16,
        PINCODE = 32,
        ALL = 65535
    }
}
