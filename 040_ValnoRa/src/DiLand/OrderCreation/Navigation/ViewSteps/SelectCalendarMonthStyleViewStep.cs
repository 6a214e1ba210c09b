using System;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Offers the month styles of the chosen calendar style.
    /// </summary>
    internal class SelectCalendarMonthStyleViewStep : SelectOptionViewStep
    {
        public SelectCalendarMonthStyleViewStep()
        {
            Title = "S_Views_SelectCalendarMonthStyle_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            foreach (var style in CalendarHelper.GetCalendarMonthStyles(ViewNavigator.ViewState.CalendarStyleId))
            {
                add(new Option(new ButtonContentContext(style), style));
            }
        }

        protected override bool Display()
        {
            var styleId = ViewNavigator.ViewState.CalendarStyleId;
            return styleId != null && CalendarHelper.GetCalendarMonthStyles(styleId).Count > 0;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.CalendarMonthStyleId = (string)argument;
            ViewNavigator.ActivateNextView();
        }
    }
}
