/*
 * Builds the HTML receipt body from a template and stores it on the order when email receipts are
 * enabled in settings. The template is chosen by the two-letter language code, and the shop,
 * customer, price and date placeholders are filled in. Each summary line becomes a table row. The
 * finished text is committed to the order's unit of work when the job runs, and the send step
 * reads it from there.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Jobs;
using System;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.IO;
using System.Text;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Saves the email body
    /// </summary>
    class SaveEmailBodyForSendReceiptByEmailViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            return WindowsApp.DiLandApp.Core.Settings.SendReceiptByEmail;
        }

        protected override Job GetJob()
        {
            var state = ViewNavigator.ViewState;
            var summary = OrderSummaryHelper.GetOrderSummary(state, false);

            // Takes the first two characters of the current language, so "de-DE" becomes "de"; the
            // language name must have at least two characters.
            var language = LocManager.CurrentLanguage.Substring(0, 2);
            var emailTemplateFile = DiLandApp.Core.FileSystemEntries.EmailTemplatesDirectory.GetChildDirectory(language,false).GetChildFile("Receipt.htm");

            if (!emailTemplateFile.Exists)
            {
                // When no language-specific Receipt.htm exists, falls back to the one in the
                // templates root.
                emailTemplateFile = DiLandApp.Core.FileSystemEntries.EmailTemplatesDirectory.GetChildFile("Receipt.htm");
            }

            var body = emailTemplateFile.ReadAllText();

            // Replacing with a null value removes the placeholder; currency and date formats
            // follow the current culture.
            body = body.Replace("%ShopName%", WindowsApp.DiLandApp.Core.Settings.ShopName);
            body = body.Replace("%ShopAddressLine1%", WindowsApp.DiLandApp.Core.Settings.ShopAddressLine1);
            body = body.Replace("%ShopAddressLine2%", WindowsApp.DiLandApp.Core.Settings.ShopAddressLine2);
            body = body.Replace("%EndUserName%", state.Order.EndUserName);
            body = body.Replace("%Price%", summary.Price.ToString("C"));
            body = body.Replace("%Date%", state.Order.Date.ToShortDateString());
            body = body.Replace("%Time%", state.Order.Date.ToShortTimeString());

            var stringBuilder = new StringBuilder();

            foreach (var line in summary.Lines)
            {
                stringBuilder.Append("<tr>");

                stringBuilder.AppendFormat("<td>{0}</td>", line.Description);
                stringBuilder.AppendFormat("<td>{0}</td>", line.Quantity);
                stringBuilder.AppendFormat("<td>{0}</td>", line.UnitPrice.ToString("C"));
                stringBuilder.AppendFormat("<td>{0}</td>", line.Price.ToString("C"));

                stringBuilder.Append("</tr>");
            }

            body = body.Replace("%Lines%", stringBuilder.ToString());

            Action action = () =>
                {
                    state.Order.SendReceiptByEmailBody = body;
                    state.Order.UnitOfWork.CommitChanges();
                };

            return new RelayJob(action);
        }
    }
}
