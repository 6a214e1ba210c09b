/*
 * Sets how order monitoring folders appear in the domain object editor: each item is labelled by
 * its Directory property, and the list of per-object actions is built from the system settings
 * each time it is requested. The only action it can add opens a dialog that edits output profile
 * channels in the folder's own session.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    using DevExpress.Xpo;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.OrderCreation.ProcessView;
    using ValnoRa.DiLand.WindowsApp;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class OrderMonitoringFolderController : DomainObjectController<OrderMonitoringFolder>
    {

        public override string GetDisplayMemberPath()
        {
            return "Directory";
        }


        /// <summary>
        /// A new list is built on every call. On any other system it stays empty, so the folder has
        /// no extra actions.
        /// </summary>
        public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, DomainObject obj)
        {
            var result = new List<EditObjectPropertiesAction>();

            // On IXVONO QuickLab systems that are not SL Pro, each folder offers the channel editor
            // of the first IXVONO output profile.
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
            {
                result.Add(new EditObjectPropertiesAction("S_Config_OutputProfiles_Channels", delegate
                {
                    // Picks the first IXVONO profile only; if none exists, the action does nothing.
                    IxvonoOutputProfile outputProfile = DomainHelper.GetOutputProfiles(obj.Session).OfType<IxvonoOutputProfile>().FirstOrDefault();
                    if (outputProfile != null)
                    {
                        // The folder's session is cast to UnitOfWork, so obj.Session must be one
                        // or the cast throws.
                        EditDomainObjectsView view = new EditDomainObjectsView(new OutputProfileChannelController(outputProfile), (UnitOfWork)obj.Session);
                        // The callback passed here is empty, so this action does nothing of its
                        // own when the dialog closes.
                        ViewUtils.OpenDialog(owner, "S_Config_OutputProfiles_Channels", view, () => { });
                    }
                }));
            }
            return result;
        }
    }
}
