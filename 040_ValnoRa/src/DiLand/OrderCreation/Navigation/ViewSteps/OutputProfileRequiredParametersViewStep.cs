/*
 * Order step that shows the required-parameters view for one output profile, identified by a key
 * given at construction.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class OutputProfileRequiredParametersViewStep : OrderViewStep
    {
        /// <summary>
        /// The key is kept as an untyped object and handed unchanged to a new view each time
        /// content is built.
        /// </summary>
        private readonly object outputProfileKey;

        public OutputProfileRequiredParametersViewStep(object outputProfileKey)
        {
            Title = "S_Views_OutputProfileRequiredParameters_Title";
            this.outputProfileKey = outputProfileKey;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new OutputProfileRequiredParametersView(outputProfileKey);
        }
    }
}
