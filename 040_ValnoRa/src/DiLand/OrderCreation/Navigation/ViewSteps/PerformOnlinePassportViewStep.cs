/*
 * Runs the online passport submission for the current order and reports the account details it
 * gathers. GetJob picks one of several job types from the order's flags and the configured ANTS
 * service, and hands each the shared accountInfo dictionary. GetFinalMessage later turns the
 * entries the job left there into localized lines under the completion message. A failed run can
 * be retried.
 */
using static ValnoRa.Base.Lang;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using System;
using System.Collections.Generic;
using System.Text;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PerformOnlinePassportViewStep : ExecuteJobViewStep
    {
        public override bool CanRetry
        {
            get { return true; }
        }
        /// <summary>
        /// Filled by the job chosen in GetJob and read after it completes; both keys and non-empty
        /// values are passed through localization.
        /// </summary>
        private Dictionary<string, object> accountInfo = new Dictionary<string, object>();

        protected override string GetFinalMessage()
        {
            var messages = new List<string>();
            foreach (var item in accountInfo)
            {
                var value = string.Empty;
                if (item.Value != null && item.Value.ToString().HasContent())
                {
                    value = item.Value.ToString();
                }

                // Entries whose value is null or empty are dropped. For example, {A: null, B: 42}
                // yields one line: the localized B, a colon, then the localized 42.
                if (value.HasContent())
                {
                    messages.Add(LocManager.GetString(item.Key) + ": " + LocManager.GetString(value));
                }
            }

            // The completion header is added whenever the dictionary has entries, even if every
            // value was empty and no lines follow it.
            if (accountInfo.Count > 0)
            {
                return LocManager.GetString("S_Messages_OperationCompleted") + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, messages.ToArray());
            }

            return "S_Messages_OperationCompleted";
        }

        protected override Job GetJob()
        {
            var orderOid = ViewNavigator.ViewState.Order.Oid;

            // A separate XPO session reads the settings and the order by Oid, apart from the
            // navigation state's unit of work.
            var session = new DevExpress.Xpo.Session();
            var settings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings(session);
            var order = session.GetObjectByKey<Order>(orderOid);
            // ANTS takes priority over UKePassport. An ANTS order with none of the four listed
            // services, or an order with neither flag, throws InvalidOperationException.
            if (order.ANTS)
            {
                if (settings.ANTSService == ANTSService.Easyephoto)
                {
                    return new ANTSJob(orderOid, settings.ANTSUserName, settings.ANTSPassword, accountInfo);
                }
                else if (settings.ANTSService == ANTSService.Easyephotov2)
                {
                    return new ANTSv2Job(orderOid, settings.ANTSv2_UserName, settings.ANTSv2_Password, accountInfo);
                }
                else if (settings.ANTSService == ANTSService.FNP)
                {
                    return new ANTSFNPJob(orderOid, settings.ANTSFNPStationCode, settings.ANTSFNPToken, accountInfo);
                }
                else if (settings.ANTSService == ANTSService.FNPv2)
                {
                    return new ANTSFNPv2Job(orderOid, settings.ANTSFNPv2_UserName, settings.ANTSFNPv2_Password, settings.ANTSFNPv2_StationCode, accountInfo);
                }

                throw new InvalidOperationException();
            }

            if (order.UKePassport)
            {
                return new UKePassportJob(orderOid, settings.UKePassportLicenseCodeProtected, accountInfo);
            }

            throw new InvalidOperationException();
        }

        protected override string GetMessage()
        {
            return "S_Views_PerformANTS_Message";
        }
    }
}
