/*
 * Builds one row per exchange-and-product key in grid_accounts, each a label and a combo box of
 * the host's accounts with the saved choice preselected; OK writes each chosen account back to
 * Common.file and closes with true.
 */
using StrategySetting.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace StrategySetting.Views
{
    /// <summary>
    /// Chooses the account of each exchange and product, the ACCOUNT section of OrderStrategy.ini
    /// that GetAccount reads, each valued "BrokerId-AccountId".
    /// </summary>
    public partial class AccountSettingWindow : Window
    {
        private static readonly string[] keys = { "SSE.S", "SSE.FO", "CFFEX.F", "CFFEX.O", "SZSE.S", "SZSE.FO", "SHFE.F", "SHFE.O", "DCE.F", "DCE.O", "CZCE.F", "CZCE.O", "INE.F" };

        private readonly Dictionary<string, ComboBox> comboBoxes = new Dictionary<string, ComboBox>();

        public AccountSettingWindow(StrategySettingViewModel viewModel)
        {
            InitializeComponent();

            // A snapshot taken when the window opens, so accounts updated afterwards are not
            // listed.
            List<string> accounts = Common.list_tradingAccount.Select(a => a.BrokerId + "-" + a.AccountId).ToList();

            foreach (string key in keys)
            {
                // Read before adding the RowDefinition, so it is the new row's zero-based index.
                int row = grid_accounts.RowDefinitions.Count;
                grid_accounts.RowDefinitions.Add(new RowDefinition());

                TextBlock label = new TextBlock { Text = key, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
                // ItemsSource is set before SelectedItem so the saved value can match a listed
                // item; a saved value that is not listed, or the "" default, leaves nothing
                // selected, and OK then writes nothing for that key.
                ComboBox comboBox = new ComboBox { ItemsSource = accounts, SelectedItem = Util.ReadString("ACCOUNT", key, "", Common.file), Margin = new Thickness(2) };
                Grid.SetRow(label, row);
                Grid.SetRow(comboBox, row);
                Grid.SetColumn(comboBox, 1);
                grid_accounts.Children.Add(label);
                grid_accounts.Children.Add(comboBox);
                comboBoxes[key] = comboBox;
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // A key with no account chosen keeps what the file has.
            foreach (KeyValuePair<string, ComboBox> pair in comboBoxes)
            {
                if (pair.Value.SelectedItem is string account)
                {
                    Util.WriteString("ACCOUNT", pair.Key, account, Common.file);
                }
            }
            DialogResult = true;
        }
    }
}
