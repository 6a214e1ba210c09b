/*
 * Changes the output profile editor for print tool use. Profiles cannot be created or deleted, the
 * fields shown depend on which system flags are set, and the property view gets extra actions for
 * channels and printer color corrections. CreateObjectView chooses the field list and then calls
 * GetObjectActions, so both read the system settings at the moment the view is built.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    using DevExpress.Xpo;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.OrderCreation.ProcessView;
    using ValnoRa.DiLand.WindowsApp;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;

    public class PrintToolOutputProfileController : OutputProfileController
    {
        public PrintToolOutputProfileController()
            : base(true)
        { }



        /// <summary>
        /// Together with CanDeleteObjects, this limits the controller to editing profiles that
        /// already exist.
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

        public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, DomainObject obj)
        {
            var result = new List<EditObjectPropertiesAction>();
            // DSTL, PrintTool and Brameren Lab systems get no extra actions.
            if (DiLandApp.Core.SystemSettings.IsDSTL) return result;
            if (DiLandApp.Core.SystemSettings.IsPrintToolOrBramerenLab) return result;

            // On AlviVik systems the channel action is left out, but the color correction action
            // below can still be added.
            bool addChannels = true; 
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                addChannels = false;
            }
            // obj must be an OutputProfile or this throws.
            OutputProfile outputProfile = (OutputProfile)obj;
            if (addChannels)
            {
                result.Add(new EditObjectPropertiesAction("S_Config_OutputProfiles_Channels", delegate
                {
                    EditDomainObjectsView view = new EditDomainObjectsView(new OutputProfileChannelController(outputProfile), (UnitOfWork)obj.Session);
                    ViewUtils.OpenDialog(owner, "S_Config_OutputProfiles_Channels", view);
                }));
            }

            // This needs both the global feature switch and the profile's own support. For
            // example, with the feature on but SupportsPrinterColorCorrections false, the result
            // holds only the channel action, if one was added.
            if (DiLandApp.Core.Features.PrinterColorCorrections && outputProfile.SupportsPrinterColorCorrections)
            {
                result.Add(new EditObjectPropertiesAction(() => true, "S_Config_OutputProfiles_PrinterColorCorrections", delegate
                {
                    // The runtime class name is passed on, and PrinterColorCorrectionController
                    // uses it as the OutputProfileType filter for the corrections it lists.
                    string type = obj.GetType().Name;
                    // Only the profile's Oid is passed. The correction controller looks the
                    // profile up again by that key in its own sessions.
                    EditDomainObjectsView view = new EditDomainObjectsView(new PrinterColorCorrectionController(outputProfile.Oid, type), (UnitOfWork)obj.Session);
                    ViewUtils.OpenDialog(owner, "S_Config_OutputProfiles_PrinterColorCorrections", view);
                }));
            }
            return result;
        }

        protected override FrameworkElement CreateObjectView(DependencyObject owner, DomainObject obj)
        {
            // Later checks overwrite earlier ones, so when several system flags are set, the last
            // matching one (Brameren Lab) decides the field list.
            string fields = obj.GetFields();
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
            {
                fields = obj.GetPrintToolFields();
            }
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                fields = obj.GetAlviVikFields();
            }
            if (DiLandApp.Core.SystemSettings.IsPrintTool)
            {
                fields = obj.GetPrintToolFields();
            }
            if (DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                fields = obj.GetBramerenLabFields();
            }
            // The actions are computed here, so they match the settings at the time the view is
            // created.
            return new EditObjectPropertiesProcessView(owner, obj, fields, GetObjectActions(owner, obj));
        }
    }
}
