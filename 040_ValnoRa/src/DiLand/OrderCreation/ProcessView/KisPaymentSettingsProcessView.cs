/*
 * Lets the user choose the currency, the accepted coins, bank notes and credit cards, the card
 * reader and the coin device, and applies these choices to the machine through the injected
 * LanleDor service. The constructor loads the current configuration. Setting the currency
 * selection fills the three denomination lists from that currency. Confirm writes each list's
 * on-screen selection back into the IsSelected flags of its MoneyInfos items. It then sends one
 * settings dictionary to ApplyOnMachine.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.OrderCreation.Controls;
using LanleDor;
using System.Collections.Generic;
using ValnoRa.DiLand.WindowsApp;
using System.Linq;
using ValnoRa.Base.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public partial class KisPaymentSettingsProcessView : ValnoRa.Base.ComponentModel.IConfirmable
    {
        private readonly ILanleDor kis;

        public KisPaymentSettingsProcessView()
        {
            InitializeComponent();

            // ... Get lanledor ...
            kis = DiLandApp.Core.LanleDor;

            // This is subscribed before UpdateData, so when UpdateData sets the configured
            // currency, this handler fires and fills the coin and note lists before the check
            // below reads their selections.
            CurrenciesListBox.SelectionChanged += WhenCurrenciesListBoxSelectionChanged;
            this.Loaded += WhenLoaded;
            UpdateData();
            
            // Coin changer and coin acceptor can't both be ticked, but both can be unticked, which
            // Confirm maps to no coin device.
            AddMutuallyExclusive(CoinChangerCheckBox, CoinMechanismCheckBox);

            if (CoinsListBox.SelectedItems.Count == 0 && BankNotesListBox.SelectedItems.Count == 0)
            {
                CreditCardOnlyCheckBox.IsChecked = true;
            }

            // This is attached only after the default is set above, so that default doesn't
            // trigger clearing; later ticks clear any coin and note selections.
            CreditCardOnlyCheckBox.Checked += WhenCreditCardOnlyCheckBoxChecked;
        }

        /// <summary>
        /// Builds the settings from the current controls and always reports success once
        /// ApplyOnMachine returns.
        /// </summary>
        public bool Confirm()
        {
            Dictionary<string, object> settings = new Dictionary<string, object>();
            settings["CreditCardName"] = CreditCardReadersListBox.SelectedValue;

            settings["IsBeforePrice"] = true;
            // The first symbol in the service's list is used, whatever the currency.
            settings["MoneySymbol"] = kis.GetMoneySymbolList().First();

            settings["Currency"] = CurrenciesListBox.SelectedValue;

            // Every list must be synchronized with respect to IsSelected flag
            settings["CreditCardList"] = GetMoneyInfos(CreditCardsListBox);
            // A hidden list has its selection cleared by GetMoneyInfos, so none of its items stay
            // flagged IsSelected.
            settings["NoteList"] = GetMoneyInfos(BankNotesListBox);
            settings["CoinList"] = GetMoneyInfos(CoinsListBox);

            settings["FreePayment"] = IsFreePaymentCheckBox.IsChecked == true;

            // The acceptor is tested first, so if both boxes were ticked the acceptor would win;
            // the click handlers normally prevent that.
            if (CoinMechanismCheckBox.IsChecked.Value)
            {
                settings["CoinDeviceType"] = ECoinDeviceType.CoinAcceptor;
            }
            else if (CoinChangerCheckBox.IsChecked.Value)
            {
                settings["CoinDeviceType"] = ECoinDeviceType.CoinChanger;
            }
            else
            {
                settings["CoinDeviceType"] = ECoinDeviceType.None;
            }

            kis.ApplyOnMachine(settings); 
            return true;
        }

        /// <summary>
        /// Replaces the list's items and restores the preselection from each item's IsSelected
        /// flag, so switching currency shows that currency's saved choices.
        /// </summary>
        private void AddMoneyInfos(ListBox lb, List<MoneyInfos> items)
        {
            // --- Setting listbox properties ---
            lb.SelectionMode = SelectionMode.Multiple;
            lb.ItemsSource = items;

            lb.SelectedItems.Clear();

            foreach (MoneyInfos item in items.Where(x => x.IsSelected))
            {
                lb.SelectedItems.Add(item);
            }
        }
        
        private void AddMutuallyExclusive(params CheckBox[] controls)
        {
            foreach (var control in controls)
            {
                // Click is raised by user clicks, not by setting IsChecked in code, so
                // UpdateData's initial ticks don't run this.
                control.Click += (sender, e) =>
                {
                    CheckBox current = (CheckBox)sender;
                    // Only ticking a box clears the others, so clicking the changer while the
                    // acceptor is ticked unticks the acceptor; unticking a box changes nothing.
                    if (current.IsChecked == true)
                    {
                        foreach (var c in controls)
                        {
                            if (c != current)
                            {
                                c.IsChecked = false;
                            }
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Mutates and returns the same list instance that backs the list box, rather than a copy.
        /// </summary>
        private List<MoneyInfos> GetMoneyInfos(ListBox lb)
        {
            var result = lb.ItemsSource as List<MoneyInfos>;
            if (lb.Visibility != Visibility.Visible)
            {
                lb.SelectedItems.Clear();
            }

            foreach (MoneyInfos m in result)
            {
                m.IsSelected = lb.SelectedItems.Contains(m);
            }

            return result;
        }
        
        private void UpdateData()
        {
            // --- Coins ---
            ECoinDeviceType configuredDeviceType = kis.GetCoinDeviceType();
            // Any other configured type ticks neither box, and Confirm then sends None.
            if (configuredDeviceType == ECoinDeviceType.CoinAcceptor)
            {
                CoinMechanismCheckBox.IsChecked = true;
            }
            else if (configuredDeviceType == ECoinDeviceType.CoinChanger)
            {
                CoinChangerCheckBox.IsChecked = true;
            }

            // --- Currency ---
            CurrenciesListBox.ItemsSource = kis.GetCurrencyList();
            // Setting this raises SelectionChanged, which loads the denomination lists for this
            // currency.
            CurrenciesListBox.SelectedItem = kis.GetConfiguredCurrency(); 

            IsFreePaymentCheckBox.IsChecked = kis.GetConfiguredFreePayment();

            // --- Credit Cards ---
            CreditCardReadersListBox.ItemsSource = kis.GetCreditCardList();
            CreditCardReadersListBox.SelectedItem = kis.GetCreditCard();
        }

        private void WhenCreditCardOnlyCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (CreditCardOnlyCheckBox.IsChecked == true)
            {
                CoinsListBox.SelectedItems.Clear();
                BankNotesListBox.SelectedItems.Clear();
            }
        }

        private void WhenCreditCardReadersSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ... Get card reader listbox ...
            var checkbox = CreditCardReadersListBox;

            // ... See if a card reader is selected.
            if (checkbox.SelectedItem != null)
            {
                string ccr = checkbox.SelectedItem.ToString();

                // A reader named None, in any letter case, hides the card list, so Confirm saves
                // no cards as selected.
                if (string.Equals(ccr, "None", StringComparison.OrdinalIgnoreCase))
                {
                    CreditCardsContainer.Visibility = Visibility.Hidden;
                    CreditCardsListBox.Visibility = Visibility.Hidden;
                }
                else
                {
                    CreditCardsContainer.Visibility = Visibility.Visible;
                    CreditCardsListBox.Visibility = Visibility.Visible;
                }
            }
        }

        private void WhenCurrenciesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is null while the list is cleared, for example when ItemsSource is
            // replaced, so there is no currency to load.
            if (CurrenciesListBox.SelectedItem == null)
            {
                return;
            }

            var currency = CurrenciesListBox.SelectedItem.ToString();

            AddMoneyInfos(CoinsListBox, kis.GetCoinsFromCurrency(currency));
            AddMoneyInfos(BankNotesListBox, kis.GetBankNotesFromCurrency(currency));
            AddMoneyInfos(CreditCardsListBox, kis.GetCreditCardFromCurrency(currency));
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            DialogControl.ExpandToMax(this);
        }
    }
}
