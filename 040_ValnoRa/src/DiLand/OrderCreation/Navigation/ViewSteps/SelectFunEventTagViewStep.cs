/*
 * An event selection step whose option list and selection handler are both empty. It adds no
 * options, and selecting updates nothing and does not move to the next view.
 */
using System;

using DevExpress.Xpo;

using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectFunEventTagViewStep : SelectOptionViewStep
    {
        public SelectFunEventTagViewStep()
        {
            this.Title = "S_Views_SelectEvent_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            
        }

        protected override void SelectOption(object argument)
        {
        }
    }
}
