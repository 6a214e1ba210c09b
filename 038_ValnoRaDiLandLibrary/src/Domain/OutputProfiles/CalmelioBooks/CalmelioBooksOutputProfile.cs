/*
 * Defines a stored output profile for photobook orders that are sent as a zipped directory over
 * FTP. Its string settings are not XPO columns: each property reads and writes a custom value
 * under its own name, and GetCustomFields returns the same names. GenerateChannels builds five
 * size channels, and each one also creates its photobook product. GetProcessJob hands each
 * envelope to CalmelioBooksProcessOrderEnvelopeJob. FormatEnvelopeNumber replaces the sequential
 * number with a 12-character string built from the time within the month and a random part.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.CalmelioBooks {
    /// <summary>
    /// XPO parent-table mapping stores this subclass's fields in its base class's table, so it adds
    /// no table of its own.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("Fotolibri PhotoSì")]
    public class CalmelioBooksOutputProfile : TransferOrderOutputProfile {
        public CalmelioBooksOutputProfile(Session session) : base(session) { }

        /// <summary>
        /// NonPersistent keeps XPO from mapping a column, so the value exists only as a custom
        /// property under the key "ExternalBranchId". The key must stay identical to its entry in
        /// GetCustomFields, and the same holds for each of the string settings below.
        /// </summary>
        [Exportable]
        [NonPersistent]
        [DomainField("External Branch Id", DomainFieldType.String)]
        public string ExternalBranchId {
            get { return GetCustomPropertyValue<string>("ExternalBranchId"); }
            set { SetCustomPropertyValue("ExternalBranchId", value); }
        }
        [Exportable]
        [NonPersistent]
        [DomainField("Op Id", DomainFieldType.String)]
        public string OpId {
            get { return GetCustomPropertyValue<string>("OpId"); }
            set { SetCustomPropertyValue("OpId",value); }
        }
        [Exportable]
        [NonPersistent]
        [DomainField("City", DomainFieldType.String)]
        public string ShopCity {
            get { return GetCustomPropertyValue<string>("ShopCity"); }
            set { SetCustomPropertyValue("ShopCity", value); }
        }
        [Exportable]
        [NonPersistent]
        [DomainField("Company", DomainFieldType.String)]
        public string ShopCompany {
            get { return GetCustomPropertyValue<string>("ShopCompany"); }
            set { SetCustomPropertyValue("ShopCompany", value); }
        }
        [Exportable]
        [NonPersistent]
        [DomainField("Email", DomainFieldType.String)]
        public string ShopEmail {
            get { return GetCustomPropertyValue<string>("ShopEmail"); }
            set { SetCustomPropertyValue("ShopEmail", value); }
        }
        [Exportable]
        [NonPersistent]
        [DomainField("Phone", DomainFieldType.String)]
        public string ShopPhone {
            get { return GetCustomPropertyValue<string>("ShopPhone"); }
            set { SetCustomPropertyValue("ShopPhone", value); }
        }
        [Exportable]
        [NonPersistent]
        [DomainField("Province", DomainFieldType.String)]
        public string ShopProvince {
            get { return GetCustomPropertyValue<string>("ShopProvince"); }
            set { SetCustomPropertyValue("ShopProvince", value); }
        }
        [Exportable]
        [NonPersistent]
        [DomainField("Street", DomainFieldType.String)]
        public string ShopStreet {
            get { return GetCustomPropertyValue<string>("ShopStreet"); }
            set { SetCustomPropertyValue("ShopStreet", value); }
        }
        [Exportable]
        [NonPersistent]
        [DomainField("Zip", DomainFieldType.String)]
        public string ShopZip {
            get { return GetCustomPropertyValue<string>("ShopZip"); }
            set { SetCustomPropertyValue("ShopZip", value); }
        }

        /// <summary>
        /// Fixed to true for every instance. AddSupportedUploadProfileType offers FtpUploadProfile
        /// to match.
        /// </summary>
        public override bool UploadZippedDirectoryViaFtp {
            get {
                return true;
            }
        }        

        /// <summary>
        /// XPO calls AfterConstruction only for newly created objects, not for ones loaded from the
        /// database. The default name is therefore set once, and the base setup runs before it.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            Name = "Fotolibri PhotoSì";
        }

        public override bool ApplyWhiteBorders() {
            return true;
        }

        public override bool CanEnlarge() {
            return false;
        }

        /// <summary>
        /// Returns false for every pair of lines, whatever their products or channels.
        /// </summary>
        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2) {
            return false;
        }

        public override bool CanReduce() {
            return true;
        }

        /// <summary>
        /// Each call registers one channel under a size key, through a factory that receives the
        /// session. The two numbers become the product's internal page width and height in mm. For
        /// example, "15x22" gives pages 146 by 220.
        /// </summary>
        public override void GenerateChannels(FileInfoEx file) {
            GenerateChannel("15x22", session => new CalmelioBooksOutputProfileChannel(session, "Fotolibro RaccontiFlex 15x22", "FOTOLIBRO_RaccontiFlex_15x22_plastopaca", 146, 220));
            GenerateChannel("20x15", session => new CalmelioBooksOutputProfileChannel(session, "Fotolibro RaccontiFlex 20x15", "FOTOLIBRO_RaccontiFlex_20X15_plastopaca", 202, 152));
            GenerateChannel("20x20", session => new CalmelioBooksOutputProfileChannel(session, "Fotolibro RaccontiFlex 20x20", "FOTOLIBRO_RaccontiFlex_20X20_plastopaca", 204, 203));
            GenerateChannel("20x30", session => new CalmelioBooksOutputProfileChannel(session, "Fotolibro RaccontiFlex 20x30", "FOTOLIBRO_RaccontiFlex_20x30_plastopaca", 203, 304));
            GenerateChannel("30x30", session => new CalmelioBooksOutputProfileChannel(session, "Fotolibro RaccontiFlex 30x30", "FOTOLIBRO_RaccontiFlex_30x30_plastopaca", 304, 304));
        }

        /// <summary>
        /// Comma-separated keys that must match the strings passed to GetCustomPropertyValue and
        /// SetCustomPropertyValue in the properties above. A misspelled entry would no longer
        /// correspond to its property.
        /// </summary>
        public override string GetCustomFields() {
            return "ExternalBranchId,OpId,ShopCompany,ShopPhone,ShopEmail,ShopStreet,ShopZip,ShopCity,ShopProvince";
        }

        public override Type GetOutputProfileChannelType() {
            return typeof(CalmelioBooksOutputProfileChannel);
        }

        /// <summary>
        /// Creates a new job for each call, keyed only by the envelope key, and leaves loading to
        /// the job.
        /// </summary>
        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey) {
            return new CalmelioBooksProcessOrderEnvelopeJob(orderEnvelopeKey);            
        }        

        public override void TransferOrderAgain(TransferOrder order) {
            // nothing to do
        }

        /// <summary>
        /// The base types are added first and FtpUploadProfile after them, so this profile extends
        /// the base list and does not replace it.
        /// </summary>
        protected override void AddSupportedUploadProfileType(Action<Type> add) {
            base.AddSupportedUploadProfileType(add);
            add(typeof(FtpUploadProfile));
        }

        protected override void AddValidationErrors(Action<string> add) {
            base.AddValidationErrors(add);
        }

        /// <summary>
        /// Delegates to GenerateNewRandomEnvelopeNumber, so envelope numbers are not sequential.
        /// </summary>
        protected override string FormatEnvelopeNumber(int candidateNumber) {
            return GenerateNewRandomEnvelopeNumber();
        }

        /// <summary>
        /// Always returns 12 characters. For example, on the 2nd of the month at 01:30 the minutes
        /// are 1440 + 90 = 1530, so the prefix is "9041530", which is 7 characters long. That
        /// leaves 5 random digits from 0 to 99998, left-padded with zeros.
        /// </summary>
        private string GenerateNewRandomEnvelopeNumber() {
            DateTime fullDate = DateTime.Now;
            var firstdayofmonth = new DateTime(fullDate.Year, fullDate.Month, 1);
            // The modulo keeps the value between 0 and 9998. The prefix is then 4 to 7 characters
            // long, which always leaves at least 5 random digits.
            int randDate = (int)((fullDate - firstdayofmonth).TotalMinutes % 9999);
            // Seeding from a new Guid's hash gives Random instances created in quick succession
            // different sequences.
            int randSeed = Guid.NewGuid().GetHashCode();
            Random random = new Random(randSeed);
            // prefisso fisso + minuti dall'inizio del mese + numero casuale
            string prefix = "904" + randDate.ToString();
            // Math.Pow returns 10^n − 1 as a double. Random.Next excludes its bound, so the random
            // part runs from 0 to 10^n − 2 and PadLeft fills it to exactly n digits.
            double doubleMaxlength = Math.Pow(10, 12 - prefix.Length) - 1;            
            return prefix + random.Next((int)doubleMaxlength).ToString().PadLeft(12 - prefix.Length, '0');
        }
    }
}
