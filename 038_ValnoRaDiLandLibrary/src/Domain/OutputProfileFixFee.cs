/*
 * Keeps a persisted table of fixed fees keyed by Code, which Initialize seeds from the output
 * profiles. Static lookups open their own Session to read it. GetFixFeeByCode reads one fee and
 * GetTotalFixFeeByCodes sums several, and both return 0 when nothing matches.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain {
    public class OutputProfileFixFee : DomainObject {

        public OutputProfileFixFee(Session session) : base(session) { }

        [Indexed]
        [Exportable]
        public string Code {
            get { return GetPropertyValue<string>("Code"); }
            set { SetPropertyValue<string>("Code", value); }
        }

        [Exportable]
        public decimal FixFee {
            get { return GetPropertyValue<decimal>("FixFee"); }
            set { SetPropertyValue<decimal>("FixFee", value); }
        }

        /// <summary>
        /// A code with no stored row yields 0, so a missing fee cannot be told apart from a zero
        /// fee.
        /// </summary>
        public static decimal GetFixFeeByCode(string code) {
            using(var session = new Session()) {
                OutputProfileFixFee item = session.FindObject<OutputProfileFixFee>(new BinaryOperator("Code", code));
                return item != null ? item.FixFee : 0m;
            }
        }

        /// <summary>
        /// Loads every stored fee and sums those whose Code appears in codes. Repeating a code in
        /// the argument does not count it twice: codes A, A with A stored at 2 gives 2.
        /// </summary>
        public static decimal GetTotalFixFeeByCodes(params string[] codes) {
            if(codes == null || codes.Length == 0) {
                return 0m;
            }
            using(var session = new Session()) {
                var items = new XPCollection<OutputProfileFixFee>(session);
                return items.Where(x => codes.Contains(x.Code)).Sum(x => x.FixFee);
            }
        }

        /// <summary>
        /// Only adds rows for codes not yet stored, so an existing row keeps its FixFee even if a
        /// profile now reports another value. Pairs with an empty code are skipped, and all new
        /// rows are committed together at the end.
        /// </summary>
        public static void Initialize() {
            using(UnitOfWork unitOfWork = new UnitOfWork()) {
                var fees = new XPCollection<OutputProfileFixFee>(unitOfWork);
                foreach(var item in DomainHelper.GetOutputProfiles(unitOfWork)) {                    
                    foreach(var pair in item.GetOutputProfileFixFees()) {
                        if(!pair.Key.IsNullOrEmpty()) {
                            // Fees created earlier in this loop are added to the loaded collection,
                            // so a code listed by several profiles keeps the first value found.
                            var fee = fees.FirstOrDefault(x => x.Code == pair.Key);
                            if(fee == null) {
                                fee = new OutputProfileFixFee(unitOfWork) {Code = pair.Key, FixFee = pair.Value};
                                fees.Add(fee);
                            }
                        }
                    }
                }
                unitOfWork.CommitChanges();
            }
        }

    }
}
