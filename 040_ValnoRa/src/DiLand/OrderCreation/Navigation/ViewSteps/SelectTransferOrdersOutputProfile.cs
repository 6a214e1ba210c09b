/*
 * Lets the operator pick an output profile for transferring orders, with one button per profile
 * enabled for transferring, named after the profile. The chosen profile's Oid is stored in the
 * transfer parameters before moving on.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// View Step usato dall'operatore per selezionare l'output profile da applicare per l'elaborazione degli ordini in timeslot
    /// </summary>
    internal class SelectTransferOrdersOutputProfile : SelectOptionViewStep
    {
        #region Constructors (1) 
        public SelectTransferOrdersOutputProfile()
        {
            Title = "S_Views_SelectTransferOrdersOutputProfile_Title";
        }
        #endregion Constructors 

        #region Overrides (2) 
        protected override void AddOptions(Action<Option> add)
        {
            // Profiles are read inside a short-lived session and kept as option arguments.
            using (var session = new Session())
            {
                // Per ogni output profile abilitato all'upload
                foreach (var op in DomainHelper.GetOutputProfilesEnabledForOrderTransferring(session))
                {
                    add(new Option(new ButtonContentContext(op.Name), op));
                }
            }
        }

        protected override void SelectOption(object argument)
        {
            // Only the Oid is stored, not the profile object loaded in the session.
            ViewNavigator.ViewState.TransferOrdersParams.OutputProfileKey = ((OutputProfile)argument).Oid;
            ViewNavigator.ActivateNextView();
        }
        #endregion Overrides 
    }
}
