/*
 * Renders the chosen ID photo card graphic into the current order line's ID photo card file,
 * filling it with field values taken from the view state. Display uses the same condition as the
 * preview step.
 */
using System.Collections.Generic;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class CreateIDPhotoCardGraphicRawImageViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            var orderViewState = ViewNavigator.ViewState;
            return orderViewState.ShowIDPhotoCardGraphicViewSteps && orderViewState.IDPhotoCardGraphic != null;
        }

        protected override void OnExecute()
        {
            var orderViewState = ViewNavigator.ViewState;
            var orderLine = orderViewState.GetCurrentOrderLine();
            // Without a current order line there is no target file, so nothing is rendered.
            if (orderLine == null)
            {
                return;
            }
            var file = orderLine.GetIDPhotoCardFile();
            var idphotoGraphic = orderViewState.IDPhotoCardGraphic;

            if (idphotoGraphic != null)
            {
                var fields = new Dictionary<string, string>();
                foreach (var field in orderViewState.GetCurrentIDPhotoCardGraphicFields())
                {
                    // Indexer assignment means a repeated key keeps its last value instead of
                    // throwing.
                    fields[field.Key] = field.Value;
                }

                idphotoGraphic.Render(
                    fields,
                    file.FullName);
            }
        }
    }
}
