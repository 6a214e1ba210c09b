/*
 * Declares a callback type that takes one double amount and returns nothing.
 */
namespace SelbeDor.Model {
    public delegate void PaymentCashBackHandler(double amount);
}
