/*
 * Holds the result of an order price calculation: a list of priced lines plus messages and
 * order-level fees. The totals for price and VAT are not stored; they are summed from the lines
 * each time they are read. The fixed, payment and shipping fees are kept separately and are not
 * part of Price. The helper methods gather the distinct output profile channels and output
 * profiles that the lines' products refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Helpers {
    internal class OrderSummaryResult {
        public OrderSummaryResult() {
            Lines = new List<OrderSummaryResultLine>();
            Messages = new List<string>();
        }

        public decimal FixFeeForMinimumPrice {
            get;
            set;
        }

        public IList<OrderSummaryResultLine> Lines {
            get;
            private set;
        }

        public IList<string> Messages {
            get;
            private set;
        }

        public decimal PaymentFee {
            get;
            set;
        }

        public decimal Price {
            // Sums line prices only; FixFeeForMinimumPrice, PaymentFee and ShippingFee are not
            // added here. An empty Lines list gives 0.
            get { return Lines.Sum(x => x.Price); }
        }

        public decimal ShippingFee {
            get;
            set;
        }

        public decimal VatAmount {
            get { return Lines.Sum(x => x.VatAmount); }
        }

        /// <summary>
        /// Lines with no product, or whose product has no default channel, are skipped. Distinct
        /// uses the channel type's default equality.
        /// </summary>
        public IList<OutputProfileChannel> GetUsedOutputProfileChannels() {
            return Lines.Where(x => x.Product != null && x.Product.DefaultOutputProfileChannel != null).Select(x => x.Product.DefaultOutputProfileChannel).Distinct().ToList();
        }

        /// <summary>
        /// Builds on the channel list, drops channels without a profile, and de-duplicates profiles
        /// that several channels share.
        /// </summary>
        public IList<OutputProfile> GetUsedOutputProfiles() {
            return GetUsedOutputProfileChannels().Where(x => x.OutputProfile != null).Select(x => x.OutputProfile).Distinct().ToList();
        }

    }

    internal class OrderSummaryResultLine {
        /// <summary>
        /// A JustCalculatedPrice of -1 marks "not calculated", which makes Price use the formula.
        /// OutputProfileAvailablePrints starts at int.MaxValue rather than zero until it is
        /// assigned.
        /// </summary>
        public OrderSummaryResultLine() {
            JustCalculatedPrice = -1;
            OutputProfileAvailablePrints = int.MaxValue;
        }

        public int ArchiveType {
            get;
            set;
        }

        public Guid CurrentOrderLineGuid {
            get;
            set;
        }

        public string Description {
            get;
            set;
        }

        public decimal Discount {
            get;
            set;
        }

        public decimal FixFee {
            get;
            set;
        }

        public bool IsServiceFee {
            get;
            set;
        }

        public decimal JustCalculatedPrice {
            get;
            set;
        }

        public int NumberOfPages {
            get;
            set;
        }

        public int OutputProfileAvailablePrints {
            get;
            set;
        }

        public string OutputProfileError {
            get;
            set;
        }

        public int OutputProfileRequiredPrints {
            get;
            set;
        }

        public PaperType PaperType {
            get;
            set;
        }

        /// <summary>
        /// A JustCalculatedPrice of zero or more, including exactly 0, replaces the formula.
        /// Otherwise, for example, UnitPrice 2.50, Quantity 4, FixFee 1 and Discount 0.50 give 2.50
        /// × 4 + 1 − 0.50 = 10.50.
        /// </summary>
        public decimal Price {
            get {
                if (JustCalculatedPrice < 0) {
                    return (UnitPrice * Quantity) + FixFee - Discount;
                } else {
                    return JustCalculatedPrice;
                }
            }
        }

        public decimal ShippingCost {
            get;
            set;
        }

        public Product Product {
            get;
            set;
        }

        public int Quantity {
            get;
            set;
        }

        public string Type {
            get;
            set;
        }

        public decimal UnitPrice {
            get;
            set;
        }

        /// <summary>
        /// Derived from Price on every read, so changing any price input or JustCalculatedPrice
        /// also changes the VAT. The rounding rules belong to CommonUtils.CalcVatAmount.
        /// </summary>
        public decimal VatAmount {
            get { return CommonUtils.CalcVatAmount(Price, VatRate); }
        }

        public decimal VatRate {
            get;
            set;
        }

    }
}
