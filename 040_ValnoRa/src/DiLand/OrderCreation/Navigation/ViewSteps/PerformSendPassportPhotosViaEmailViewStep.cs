/*
 * Builds and runs the job that emails the order's passport photos. The subject joins the localized
 * subject text, today's short date and the shop name with " # ". The body is an HTML template
 * chosen by product family. It is looked up first in a folder named after the first two letters of
 * the current language, then in the templates root.
 */
using static ValnoRa.Base.Lang;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Text;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PerformSendPassportPhotosViaEmailViewStep : ExecuteJobViewStep
    {
        public override bool CanRetry
        {
            get { return true; }
        }

        protected override string GetFinalMessage()
        {
            return "S_Messages_OperationCompleted";
        }

        protected override Job GetJob()
        {
            // Only the two-letter prefix is kept, so a language such as fr-FR selects the fr
            // subfolder.
            var currentLanguage = LocManager.CurrentLanguage.Substring(0, 2);

            var settings = Settings.GetSettings();
            var orderOid = ViewNavigator.ViewState.Order.Oid;
            var subject = LocManager.GetString("S_Texts_PassportPhotosViaEmail_Subject");
            var messageSubject = StringUtils.Separate(" # ", subject, DateTime.Today.ToShortDateString(), settings.ShopName);

            var templateFileName = "DefaultIDPhoto.htm";
            
            if (DomainGlobal.IsIxvonoPrintToolFamilyProduct)
            {
                templateFileName = "IDPhoto.htm";
            }

            var file = DiLandApp.Core.FileSystemEntries.EmailTemplatesDirectory
                .GetChildDirectory(currentLanguage).GetChildFile(templateFileName);
            // The root copy is used whenever the language subfolder does not contain the template.
            if (!file.Exists)
            {
                file = DiLandApp.Core.FileSystemEntries.EmailTemplatesDirectory.GetChildFile(templateFileName);
            }
            var messageBody = file.ReadAllText();

            return new SendPassportPhotosViaEmailJob(orderOid, "idphoto@photo-service.example", messageSubject, messageBody);
        }

        protected override string GetMessage()
        {
            return "S_Views_PerformSendPassportPhotosViaEmail_Message";
        }
    }
}
