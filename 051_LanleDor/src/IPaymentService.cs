using System;
using System.Collections.Generic;

namespace LanleDor
{
    /// <summary>
    /// Payment functionnalities for Draveza model.
    /// </summary>
    public interface IPaymentService
    {
        /// <summary>
        /// Event raised when a payment is made using an external device.
        /// </summary>
        event EventHandler<DravezaMoneyInsertedEventArgs> MoneyInserted;

        /// <summary>
        /// Event raised when a money is cashback using an external device.
        /// </summary>
        event EventHandler<DravezaMoneyInsertedEventArgs> MoneyCashedback;

        /// <summary>
        /// Event raised when a payment is finished.
        /// </summary>
        event EventHandler PaymentFinished;

        /// <summary>
        /// Event raised when the status is changed.
        /// </summary>
        event EventHandler<DravezaStatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Event raised when we restart a session due to a payment device disconnection
        /// </summary>
        event EventHandler<DravezaPaymentRestartStartEventArgs> PaymentRestartStartEvent;

        /// <summary>
        /// Close event that was raised when we try to restart a session due to a payment device disconnection
        /// </summary>
        event EventHandler<DravezaPaymentRestartEndEventArgs> PaymentRestartEndEvent;

        /// <summary>
        /// Opens a payment session.
        /// </summary>
        /// <param name="amount">Amount to pay.</param>
        /// <param name="paymentTypes">Type of supported payment.</param>
        /// <returns>True if function succeeded. False otherwise (error, already openned or stopped.</returns>
        bool OpenPaymentSession(double amount, List<EPaymentType> paymentTypes = null, bool maintenanceMode = false);

        /// <summary>
        /// Closes a payment session.
        /// </summary>
        void ClosePaymentSession(decimal amountToRefund);

        /// <summary>
        /// Moves the session to Suspended without closing it or refunding.
        /// </summary>
        void SuspendPaymentSession();

        /// <summary>
        /// Get supported payment types (see EPaymentType).
        /// </summary>
        /// <returns>List of supported payment types.</returns>
        List<EPaymentType> GetPaymentTypes();

        /// <summary>
        /// Changes the current language of the payment system.
        /// </summary>
        /// <param name="language">Language to use to interact with the user.</param>
        void SetLanguage(string language);

        /// Credit Card

        /// <summary>
        /// Set credit card payment Credit or Debit
        /// </summary>
        /// <param name="isDebit"></param>
        void SetCreditCardDebitOrCredit(bool isDebit);

        /// <summary>
        /// Check return true if card payment device are ready to accept cashback payment transation
        /// </summary>
        /// <returns></returns>
        bool IsCashbackAvailable();

        /// <summary>
        /// Check return true if card payment device have supported amount
        /// </summary>
        /// <param name="minAmount">supported min amount</param>
        /// <param name="maxAmount">supported max amount</param>
        /// <returns> false sif information not available </returns>
        bool GetSupportedAmount(out double minAmount,out double maxAmount);

        /// <summary>
        /// Check return true if card payment device have supported cashback amount
        /// </summary>
        /// <param name="minAmount">supported min cashback amount</param>
        /// <param name="maxAmount">supported max cashback amount</param>
        /// <returns> false sif information not available </returns>
        bool GetCashbackSupportedAmount(out double minAmount, out double maxAmount);

        /// <summary>
        /// Ask card payment device to make cashback amount transformed in free payment
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        bool Cashback(double amount);

        /// Smart Card
        ///
        /// <summary>
        /// Event raised when smart card is inserted
        /// </summary>
        event EventHandler<SmartCardInsertedEventArgs> OnSmartCardInsertedEvent;

        /// <summary>
        /// Event raised when smart card is removed 
        /// </summary>
        event EventHandler<SmartCardRemovedEventArgs> OnSmartCardRemovedEvent;

        /// <summary>
        /// Check card reader available
        /// </summary>
        /// <returns></returns>
        bool IsSmartCardAvailable();

        /// <summary>
        /// Start listening Event for card reader
        /// </summary>
        void SmartCardStartListening();

        /// <summary>
        /// Stop listening Event for card reader
        /// </summary>
        void SmartCardStopListening();

        /// <summary>
        /// Write amount on smart card
        /// </summary>
        /// <param name="unitAmout">unit pulse of payment to store on card</param>
        /// <returns>true if operation successful</returns>
        bool SmartCardWriteCardStructure(int unitAmout);

        /// <summary>
        /// Debit amount on smart card
        /// </summary>
        /// <param name="unitDebit">unit pulse of payment to debit on card</param>
        /// <returns>true if operation successful</returns>
        bool SmartCardDebit(int unitDebit);

        /// <summary>
        /// Check If Smart Card is enabled on KU
        /// </summary>
        /// <returns>true if Smart card is enabled</returns>
        bool IsSmartCardConfigured();

        /// <summary>
        /// Enable or Disable Smart Card on KU
        /// </summary>
        void SmartCardConfigure(bool yes);

        /// <summary>
        /// Gets the smart card keyId
        /// </summary>
        /// <returns>current smart card keyId</returns>
        string GetSmartCardKeyId();

        /// <summary>
        /// Sets the smart card keyId
        /// </summary>
        void SetSmartCardKeyId(string keyId);

        /// <summary>
        /// Lists of symbols, cards and currencies to offer in configuration.
        /// </summary>
        List<string> GetMoneySymbolList();
        List<string> GetCreditCardList();
        List<string> GetCurrencyList();

        /// <summary>
        /// None when no coin device is configured.
        /// </summary>
        ECoinDeviceType GetCoinDeviceType();

        string GetCreditCard();
        string GetConfiguredCurrency();
        bool GetConfiguredFreePayment();
        /// <summary>
        /// The out flag tells whether the symbol is placed before the price.
        /// </summary>
        string GetConfiguredMoneySymbol(out bool moneySymbolIsBeforePrice);

        /// <summary>
        /// Entries for the given currency; the IsSelected flag marks active ones.
        /// </summary>
        List<MoneyInfos> GetBankNotesFromCurrency(string currency);
        List<MoneyInfos> GetCoinsFromCurrency(string currency);
        List<MoneyInfos> GetCreditCardFromCurrency(string currency);

        /// <summary>
        /// Applies configuration key/value pairs; returns false when not applied.
        /// </summary>
        bool ApplyOnMachine(Dictionary<string, object> data);
        /// <summary>
        /// Same signatures as the global IPaymentService; one implementation satisfies both.
        /// </summary>
        TicketInfo GetTicketInfo();
        TicketInfo IncreaseTicketInfo();

        /// <summary>
        /// Returns a result code for a combined network and payment check.
        /// </summary>
        int NetworkAndPaymentTest();

    }
}
