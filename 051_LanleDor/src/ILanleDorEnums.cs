namespace LanleDor
{
    /// <summary>
    /// Draveza Tools.
    /// </summary>
    public enum EDravezaTool
    {
        /// <summary>
        /// Only tool accepted by RunTool.
        /// </summary>
        TicketZ,
    }

    /// <summary>
    /// Status of the payment model.
    /// </summary>
    public enum EModelPaymentStatus
    {
        /// <summary>
        /// NOK is zero, so an uninitialised value reads as failure.
        /// </summary>
        NOK,
        OK
    }

    public enum ENetworkConnectionType
    {
        /// <summary>
        /// None is zero and is the default for an unset connection type.
        /// </summary>
        None,
        Lan,
        Modem3G
    }

    /// <summary>
    /// Informations on the device to use in order to pay.
    /// </summary>
    public enum EPaymentDeviceType
    {
        /// <summary>
        /// Same members in the same order as EPaymentType, so the two map by value.
        /// </summary>
        All, Free, Coin, Bill, CreditCard, QrCode, Online, Test, Prepaid
    }

    /// <summary>
    /// Status of a payment process.
    /// </summary>
    public enum EPaymentStatus
    {
        /// <summary>
        /// None is zero; Error is the last member.
        /// </summary>
        None, Initializing, Opened, Closed, Suspended, Refunded, Error
    }

    /// <summary>
    /// Supported payment type.
    /// </summary>
    public enum EPaymentType
    {
        /// <summary>
        /// All is zero; it is also the default for an unspecified list member.
        /// </summary>
        All, Free, Coin, Bill, CreditCard, QrCode, Online, Test, Prepaid
    }

    /// <summary>
    /// Status of a printer.
    /// </summary>
    public enum EPrinterStatus
    {
        /// <summary>
        /// Negative values mark unknown and failed states; INITIALIZING is 0, READY 1, BUSY 2, FULL
        /// 3, REFILL 4.
        /// </summary>
        UNKNOWN = -2, KO = -1, INITIALIZING, READY, BUSY, FULL, REFILL
    }

    public enum ECoinDeviceType
    {
        /// <summary>
        /// None is zero when no coin device is fitted.
        /// </summary>
        None,
        CoinAcceptor,
        CoinChanger
    }
}
