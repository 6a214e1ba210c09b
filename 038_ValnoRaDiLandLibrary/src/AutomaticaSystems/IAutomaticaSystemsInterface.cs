/*
 * Defines a payment and watchdog contract. Callers start a payment for a decimal amount or abort
 * it, and learn the outcome through PaymentCompleted or PaymentFailed. A watchdog can be refreshed
 * or disabled, and remaining print counts pushed as an array.
 */
using System;
using ValnoRa.Base;
using System.Windows;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.DiLand.Library.Components;


namespace ValnoRa.DiLand.Library.AutomaticaSystems
{
    public interface IAutomaticaSystemsInterface
    {
        event EventHandler<EventArgs> PaymentCompleted;
        event EventHandler<EventArgs> PaymentFailed;
        void AbortPayment();
        void DisableWatchDog();
        void Init();
        void RefreshWatchDog();
        void StartPayment(decimal amount);
        void UpdateRemainingPrints(int[] remainingPrints);
    }
}
