/*
 * Holds a named product option with an extra per-unit price and a function that builds its button
 * content from a bool.
 */
using ValnoRa.Base;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class EasyPrintProductOption {
        /// <summary>
        /// Here AdditionalUnitPrice stays 0 and GetContextFunc stays null.
        /// </summary>
        public EasyPrintProductOption(String name) {
            this.Name = name;
        }
        public EasyPrintProductOption(String name, decimal additionalUnitPrice, Func<bool, ButtonContentContext> getContextFunc) {
            this.Name = name;
            this.AdditionalUnitPrice = additionalUnitPrice;
            this.GetContextFunc = getContextFunc;
            if (this.GetContextFunc == null) {
                // A null function falls back to a context built from Name alone, ignoring the
                // bool.
                this.GetContextFunc = (loadImages) => new ButtonContentContext(this.Name);
            }
        }

        public decimal AdditionalUnitPrice { get; private set; }
        public Func<bool, ButtonContentContext> GetContextFunc { get; private set; }
        public String Name { get; private set; }
    }
}
