using System;
using System.Collections.Generic;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Offers the calendar styles that fit a dynamic calendar's page (size, months a page, paper
    /// media type).
    /// </summary>
    internal class SelectCalendarStyleViewStep : SelectOptionViewStep
    {
        public SelectCalendarStyleViewStep()
        {
            Title = "S_Views_SelectCalendarStyle_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            foreach (var style in GetStyles())
            {
                add(new Option(new ButtonContentContext(style), style));
            }
        }

        protected override bool Display()
        {
            return GetStyles().Count > 0;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.CalendarStyleId = (string)argument;
            ViewNavigator.ActivateNextView();
        }

        private ICollection<string> GetStyles()
        {
            var product = ViewNavigator.ViewState.Product;
            if (product == null || !product.IsDynamicCalendar || product.DefaultOutputProfileChannel == null)
            {
                return new List<string>();
            }
            var calendar = product as DalvoVikCalendarProduct;
            var channel = product.DefaultOutputProfileChannel;
            return CalendarHelper.GetCalendarStyles(channel.MaxWidth, channel.MaxHeight, calendar == null ? 1 : calendar.MonthsPerPage, product.PaperMediaType);
        }
    }
}
