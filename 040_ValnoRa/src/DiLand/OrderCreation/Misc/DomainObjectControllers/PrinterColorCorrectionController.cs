/*
 * Edits the printer color corrections for one output profile type, given by the profile key and
 * the type name passed in. Loading the items first generates corrections if the profile has no
 * correction fields, then lists the corrections whose OutputProfileType matches. A Generate action
 * appears only when the profile has correction fields. It lets the user choose fields in a dialog;
 * the chosen fields regenerate the corrections and are stored on the profile as a comma-separated
 * list, and then the list is refreshed.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    using static ValnoRa.Base.Lang;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
    using ValnoRa.DiLand.OrderCreation;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.ProcessView;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.DiLand.WindowsApp;

    public class PrinterColorCorrectionController : DomainObjectController<PrinterColorCorrection>
    {
        /// <summary>
        /// Oid of the output profile; GetOutputProfile compares each profile's Oid with it.
        /// </summary>
        int outputProfileKey;
        /// <summary>
        /// Runtime class name of the profile, used as the OutputProfileType filter in GetItems.
        /// </summary>
        string type;

        public PrinterColorCorrectionController(int outputProfileKey, string type)
        {
            this.outputProfileKey = outputProfileKey;
            this.type = type;
        }

        /// <summary>
        /// Creating, deleting and duplicating are all turned off, so corrections change only by
        /// editing or through the Generate action.
        /// </summary>
        public override bool CanCreateNewObjects
        {
            get
            {
                return false;
            }
        }

        public override bool CanDeleteObjects
        {
            get
            {
                return false;
            }
        }

        public override bool CanDuplicateObjects
        {
            get
            {
                return false;
            }
        }

        public override string GetDisplayMemberPath()
        {
            return "DisplayName";
        }

        public override IList GetItems(Session session)
        {
            OutputProfile outputProfile = GetOutputProfile(session);
            // If no profile matches the key, generation is skipped, but the filtered collection is
            // still returned.
            if (outputProfile != null && outputProfile.GetPrinterColorCorrectionFields().Count == 0)
            {
                outputProfile.GeneratePrinterColorCorrections();
            }
            // The filter uses only the type name, not the profile key, so every profile of the
            // same class sees this same list.
            return new XPCollection<PrinterColorCorrection>(session, new BinaryOperator("OutputProfileType", type));
        }

        protected override void AddActions(Action<DomainObjectControllerAction> add)
        {
            base.AddActions(add);
            // The profile is looked up in a new Session created only for this check, not in a
            // session passed in by a caller.
            OutputProfile outputProfile = GetOutputProfile(new Session());
            if (outputProfile != null && outputProfile.GetPrinterColorCorrectionFields().Count > 0)
            {
                add(new DomainObjectControllerAction("S_Texts_Generate", GetPrinterColorCorrectionByFields));
            }
        }

        private OutputProfile GetOutputProfile(Session session)
        {
            // Scans every output profile loaded in the session and returns null if no Oid matches.
            foreach (var x in new XPCollection<OutputProfile>(session))
            {
                if (x.Oid == outputProfileKey)
                {
                    return x;
                }
            }
            return null;
        }

        private void GetPrinterColorCorrectionByFields(DependencyObject owner)
        {
            // The IXVONO reset is committed in its own unit of work before the chooser opens, so it
            // is stored even if the dialog is cancelled.
            using (UnitOfWork uow1 = new UnitOfWork())
            {
                IxvonoOutputProfile ixvonoOutputProfile = GetOutputProfile(uow1) as IxvonoOutputProfile;
                if (ixvonoOutputProfile != null)
                {
                    ixvonoOutputProfile.ResetColorCorrections();
                }
                uow1.CommitChanges();
            }

            // This second unit of work holds the profile that the dialog callback changes and
            // commits when the user confirms.
            UnitOfWork uow = new UnitOfWork();
            List<NameValue<string, string>> nameValues = new List<NameValue<string, string>>();
            var outputProfile = GetOutputProfile(uow);
            var fields = outputProfile.GetPrinterColorCorrectionFields();
            // A null field list becomes an empty string before the split. For example, a stored
            // value of "A,C" gives {"A","C"}, so fields A and C start out selected.
            string[] selected = StringUtils.OrDefault(outputProfile.PrinterColorCorrectionFields, "").Split(',');
            var selectedColorCorrections = new List<NameValue<string, string>>();
            foreach (string field in fields)
            {
                // Each option shows a localized label, looked up with a key built from the field
                // name, and keeps the raw field name as its value.
                NameValue<string, string> nameValue = new NameValue<string, string>(LocManager.GetString("S_Views_PrintersStatus_" + field), field);
                nameValues.Add(nameValue);
                if (selected.Contains(field))
                {
                    selectedColorCorrections.Add(nameValue);
                }
            }
            
            // selectedColorCorrections holds the options that match the stored list, so those
            // fields start out selected when the chooser opens.
            ChooserProcessView content = new ChooserProcessView(nameValues, "Name", null, true, selectedColorCorrections);

            ViewUtils.OpenDialog(owner, "S_PrinterColorCorretions_GetPrinterColorCorrectionByFields_Title", "S_PrinterColorCorretions_GetPrinterColorCorrectionByFields_Help", content,
                delegate
                {
                    // On confirm, choosing fields A and B regenerates the corrections for
                    // ["A","B"] and stores "A,B" in PrinterColorCorrectionFields. The change is
                    // then committed and a refresh is requested.
                    var selset = content.SelectedItems.OfType<NameValue<string, string>>().ToList();
                    outputProfile.GeneratePrinterColorCorrections(selset.Select(x => x.Value).ToList());
                    outputProfile.PrinterColorCorrectionFields = string.Join(",", selset.Select(x => x.Value));
                    uow.CommitChanges();
                    OnRefreshRequested();
                });
        }
    }
}
