using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LanleDor;
using Toolbox;
using Toolkit;

namespace SelbeDor.Model
{
    /// <summary>
    /// Currency, money and payment-device settings of the kiosk, kept in the configuration file of
    /// the payment service:
    ///   &lt;Payment currency="EUR" moneySymbol="€" isBeforePrice="false" freePayment="false"
    ///            creditCard="None" coinDeviceType="CoinAcceptor"/&gt;
    ///   &lt;MoneySymbols&gt;&lt;MoneySymbol&gt;€&lt;/MoneySymbol&gt;...&lt;/MoneySymbols&gt;
    ///   &lt;CreditCardReaders&gt;&lt;Reader&gt;None&lt;/Reader&gt;...&lt;/CreditCardReaders&gt;
    ///   &lt;Currency id="EUR"&gt;&lt;Money type="Coin|Note|CreditCard" value="0.50" image=".." channel="1"
    ///            pulse="1" selected="true"/&gt;...&lt;/Currency&gt;
    /// Reads of a missing file or entry give empty values.
    /// </summary>
    public class PaymentConfiguratorModel
    {
        private XmlManagement Open()
        {
            XmlManagement xml = new XmlManagement();
            xml.Open(ProjectInformations.Instance.GetServiceConfigurationFile("ServicePaymentManagement"));
            return xml;
        }

        private List<String> GetValues(string xpath)
        {
            return Open().GetNodeListFromXPath(xpath).Cast<XmlNode>().Select(x => x.InnerText).ToList();
        }

        private string GetSetting(string name)
        {
            return Open().GetAttributeValueFromXPath("//Payment", name);
        }

        private List<MoneyInfos> GetMoney(string currency, string type)
        {
            XmlManagement xml = Open();
            return xml.GetNodeListFromXPath("//Currency[@id='" + currency + "']/Money[@type='" + type + "']").Cast<XmlNode>()
                .Select(x => new MoneyInfos
                {
                    Value = xml.GetAttributeValueFromNode(x, "value"),
                    ImagePath = xml.GetAttributeValueFromNode(x, "image"),
                    Channel = xml.GetAttributeValueFromNode(x, "channel"),
                    Pulse = xml.GetAttributeValueFromNode(x, "pulse"),
                    IsSelected = xml.GetAttributeValueFromNode(x, "selected") == "true"
                }).ToList();
        }

        public List<String> GetMoneySymbolList() { return GetValues("//MoneySymbols/MoneySymbol"); }
        public List<String> GetCreditCardList() { return GetValues("//CreditCardReaders/Reader"); }
        public List<String> GetCurrencyList() { return GetValues("//Currency/@id"); }

        public ECoinDeviceType GetCoinDeviceType()
        {
            ECoinDeviceType type;
            return Enum.TryParse(GetSetting("coinDeviceType"), out type) ? type : ECoinDeviceType.None;
        }

        public String GetCreditCard() { return GetSetting("creditCard"); }
        public String GetConfiguredCurrency() { return GetSetting("currency"); }

        public String GetConfiguredMoneySymbol(out bool moneySymbolIsBeforePrice)
        {
            moneySymbolIsBeforePrice = GetSetting("isBeforePrice") == "true";
            return GetSetting("moneySymbol");
        }

        public List<MoneyInfos> GetBankNotesFromCurrency(String currency) { return GetMoney(currency, "Note"); }
        public List<MoneyInfos> GetCoinsFromCurrency(String currency) { return GetMoney(currency, "Coin"); }
        public List<MoneyInfos> GetCreditCardFromCurrency(String currency) { return GetMoney(currency, "CreditCard"); }

        public bool GetConfiguredFreePayment() { return GetSetting("freePayment") == "true"; }

        /// <summary>
        /// Writes the settings given by the payment configuration screen (Currency, CreditCardName,
        /// MoneySymbol, IsBeforePrice, FreePayment, CoinDeviceType and the selection flags of
        /// CoinList, NoteList and CreditCardList for that currency). False when the file cannot be
        /// opened or written.
        /// </summary>
        public bool ApplyOnMachine(Dictionary<String, Object> data)
        {
            try
            {
                XmlManagement xml = Open();
                string currency = Convert.ToString(data["Currency"]);
                bool ok = xml.SetAttributeValueFromXPath("//Payment", "currency", currency)
                    && xml.SetAttributeValueFromXPath("//Payment", "creditCard", Convert.ToString(data["CreditCardName"]))
                    && xml.SetAttributeValueFromXPath("//Payment", "moneySymbol", Convert.ToString(data["MoneySymbol"]))
                    && xml.SetAttributeValueFromXPath("//Payment", "isBeforePrice", Convert.ToString(data["IsBeforePrice"]).ToLower())
                    && xml.SetAttributeValueFromXPath("//Payment", "freePayment", Convert.ToString(data["FreePayment"]).ToLower())
                    && xml.SetAttributeValueFromXPath("//Payment", "coinDeviceType", Convert.ToString(data["CoinDeviceType"]));
                foreach (KeyValuePair<string, string> list in new Dictionary<string, string> { { "CoinList", "Coin" }, { "NoteList", "Note" }, { "CreditCardList", "CreditCard" } })
                    foreach (MoneyInfos money in (List<MoneyInfos>)data[list.Key])
                        xml.SetAttributeValueFromXPath("//Currency[@id='" + currency + "']/Money[@type='" + list.Value + "'][@value='" + money.Value + "']",
                            "selected", money.IsSelected ? "true" : "false");
                if (ok)
                    xml.Save();
                return ok;
            }
            catch
            {
                return false;
            }
        }
    }
}
