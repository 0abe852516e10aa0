/*
 * Shows the strategies kept in an INI file next to the entry assembly, one row per section, and
 * sends their legs as orders. Rows are loaded from that file when the control loads, or one at a
 * time when a message on this control's channel carries a strategy guid. Each row's quotes are
 * subscribed through the view model on a background thread. Buy and Sell re-read the strategy from
 * the file, check that each leg has an account mapped in its ACCOUNT section, then build and send
 * one order per leg and log each one to a history file. Adding, sending and slicing settings are
 * requested from other widgets by publishing on the event platform or a quote topic.
 */
using I4Framework;
using I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Prisms.Regions;
using StrategySetting.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace StrategySetting.Views
{
    /// <summary>
    /// StrategySettingView.xaml 的互動邏輯
    /// </summary>
    public partial class StrategySettingView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget
    {
        /// <summary>
        /// Set only through SetMdiWindow; btn_newStrategy_Click passes it as the window a new tab
        /// comes from, so it stays null if the host never calls that method.
        /// </summary>
        private IMdiWindow? mdiWindow = null;
        public IMdiWindow? MdiWindow => mdiWindow;

        /// <summary>
        /// Guid.Empty means no channel has been chosen yet; UserControl_Loaded checks for it and
        /// then takes the channel the control finds for itself.
        /// </summary>
        public Guid channel = Guid.Empty;
        private readonly ICommonLogs commonLogs = StrategySettingModule.CommonLogs;

        /// <summary>
        /// Static, so every instance of this view sends through the same order service, taken from
        /// the module when the class is first used.
        /// </summary>
        private static readonly IOrderService TradeAPI = StrategySettingModule.OrderService;

        public IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// The platform this view is subscribed to for its current channel; null until SetChannelId
        /// runs, which is why Dispose and SetChannelId check it before unsubscribing.
        /// </summary>
        private IEventPlatform? eventPlatform = null;

        public IGobalSetting gobalSetting = null;

        /// <summary>
        /// Taken from the DataContext in the constructor; it owns the bound strategyItems
        /// collection, the account data and the quote subscriptions.
        /// </summary>
        private StrategySettingViewModel viewModel;

        /// <summary>
        /// StrategySettingView
        /// </summary>
        /// <param name="eventPlatformFactory"></param>
        /// <param name="gobalSetting"></param>
        public StrategySettingView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            // InitializeComponent must run first: the DataContext read below is expected to be a
            // StrategySettingViewModel once the XAML is loaded, and the cast gives null otherwise.
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            viewModel = this.DataContext as StrategySettingViewModel;
            // The view model gets a back reference to this view before its service events are
            // hooked up.
            viewModel.view = this;
            viewModel.SetServiceEvents();

            // The grid binds straight to the view model's collection, so each Add, Remove or Clear
            // on strategyItems shows up as a row change.
            dataGrid.ItemsSource = viewModel.strategyItems;

            // Common.file and Common.file_history are static, so every instance of this view reads
            // and writes the same two files in the entry assembly's folder.
            FileInfo assembly = new FileInfo(Assembly.GetEntryAssembly().Location);
            //策略單登入檔
            Common.file = assembly.Directory.FullName + "\\OrderStrategy.ini";
            Common.file_history = assembly.Directory.FullName + "\\OrderStrategyHistory.ini";
        }

        public void Dispose()
        {
            // Teardown undoes what the view set up: message registrations, quote subscriptions
            // (stopped on a background thread), the view model's service events, and the event
            // platform subscription if a channel was ever set.
            Func.UnRegisterAllMessage(this);

            UnSubSymbols();

            viewModel.UnSetServiceEvents();

            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }
        }

        #region mdiWindow, headerMenu, subWindow
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }
        #endregion mdiWindow, headerMenu, subWindow

        #region IChannelObject
        public Guid GetChannelId()
        {
            return channel;
        }

        public void SetChannelId(Guid channel)
        {
            // The handler is detached from the old channel's platform before the new one is
            // fetched, so messages from both channels never reach this view at once.
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }
            this.channel = channel;
            // The platform is looked up by the channel guid's string form; the guid itself is also
            // what OnEventPlatformMessage compares incoming args against.
            eventPlatform = eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            eventPlatform.Subscribe(this.OnEventPlatformMessage);
        }
        #endregion
        #region IAddNewTabWidget
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {

        }
        #endregion
        #region IMasterWidget
        /// <summary>
        /// No settings are saved for this widget: the string is empty and SetSettingString ignores
        /// what it is given.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            return "";
        }

        void IMasterWidget.SetSettingString(string setting)
        {
        }

        #endregion
        /// <summary>
        /// Asks the general channel to open the menu item for adding a strategy as a topmost tab,
        /// tied to this view's channel, with a JSON parameter whose StrategyMode is "1".
        /// </summary>
        private void btn_newStrategy_Click(object sender, RoutedEventArgs e)
        {
            OpenAddNewTabWidgetEventPlatformArgs args = new OpenAddNewTabWidgetEventPlatformArgs(this, channel);
            args.SetChannel(EventPlatformChannelEnum.EventPlatFormChannel_General);
            args.Args = MenuGroupItems.側單設定_新增;
            args.IsTopmost = true;
            args.From = this.mdiWindow;

            JObject jobj = new JObject();
            jobj["StrategyMode"] = "1";

            // The parameter goes out as compact JSON text, here {"StrategyMode":"1"}.
            args.Param = jobj.ToString(Formatting.None);
            eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatFormChannel_General).Publish(args);
        }

        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                // Only args for this view's channel are handled; any other channel guid and any
                // non-EventPlatformArgs object are ignored.
                if (obj is EventPlatformArgs args && args.Guid == this.channel)
                {
                    switch (args.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.EventPlatFormChannel_ABC:
                            if (args is AddNewTabEventPlatformArgs addNewTabArgs)
                            {
                                // Args is turned to text and parsed as JSON; a message without a
                                // StrategyGuid property does nothing, and one that fails to parse
                                // ends in the catch below.
                                JObject jObject = JsonConvert.DeserializeObject(addNewTabArgs.Args.ToString()) as JObject;
                                if (jObject["StrategyGuid"] != null)
                                {
                                    string strategyGuid = jObject["StrategyGuid"].ToString();
                                    UpdateOrderStrategy(strategyGuid);
                                }

                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so one bad message does not reach the event
                // platform's caller.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 更新側單策略
        /// </summary>
        /// <param name="StrategyGuid"></param>
        void UpdateOrderStrategy(string StrategyGuid = "")
        {
            // With a guid, this adds the row for that one section. With no guid, it reloads every
            // row. A missing file leaves the grid as it is in both cases.
            if (File.Exists(Common.file))
            {
                if (!string.IsNullOrEmpty(StrategyGuid))
                {
                    // The section's keys are listed first, and only the six known keys are read;
                    // any other key in the section is skipped.
                    var v_keys = Util.ReadKeys(StrategyGuid, Common.file);
                    if (v_keys != null)
                    {
                        string v_name = "";
                        string v_symbol = "";
                        string v_qty = "";
                        string v_setqty = "";
                        string v_pricetype = "";
                        string v_sliced = "";
                        foreach (string key in v_keys)
                        {
                            if (key == "Name")
                            {
                                v_name = Util.ReadString(StrategyGuid, key, "", Common.file);
                                continue;
                            }
                            if (key == "Symbol")
                            {
                                v_symbol = Util.ReadString(StrategyGuid, key, "", Common.file);
                                continue;
                            }
                            if (key == "Qty")
                            {
                                v_qty = Util.ReadString(StrategyGuid, key, "", Common.file);
                                continue;
                            }
                            if (key == "SetQty")
                            {
                                v_setqty = Util.ReadString(StrategyGuid, key, "", Common.file);
                                continue;
                            }
                            if (key == "PriceType")
                            {
                                v_pricetype = Util.ReadString(StrategyGuid, key, "", Common.file);
                                continue;
                            }
                            if (key == "Sliced")
                            {
                                v_sliced = Util.ReadString(StrategyGuid, key, "", Common.file);
                                continue;
                            }
                        }
                        // A section becomes a row only when Name, Symbol and Qty are all
                        // non-empty.
                        if (!string.IsNullOrEmpty(v_name) && !string.IsNullOrEmpty(v_symbol) && !string.IsNullOrEmpty(v_qty))
                        {
                            int v_intSetQty = 1;
                            // TryParse fails on empty or non-numeric text, so a missing SetQty
                            // becomes 1, as does 0 or less. For example, "3" stays 3 while "0",
                            // "-2" and "" all become 1.
                            if (!int.TryParse(v_setqty, out v_intSetQty) || v_intSetQty <= 0)
                            {
                                v_intSetQty = 1;
                            }
                            int v_intPriceType = 0;
                            // A PriceType that fails to parse leaves 0, because TryParse writes 0
                            // on failure.
                            int.TryParse(v_pricetype, out v_intPriceType);

                            StrategyItem item = new StrategyItem(viewModel, StrategyGuid, v_name, v_symbol, v_qty, v_intSetQty, v_intPriceType, v_sliced);

                            // The row is added and subscribed through the Dispatcher, because this
                            // path runs from an event platform message and strategyItems is bound
                            // to the grid. No check is made for a row that already has this guid,
                            // so each such message adds a new row.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                viewModel.strategyItems.Add(item);
                                SubSymbols(item);
                            }));
                        }
                    }
                }
                else
                {
                    // Full reload: quote subscriptions for all rows are dropped and the collection
                    // is emptied before the file is read again, so deleted or renamed sections
                    // vanish.
                    UnSubSymbols();
                    viewModel.strategyItems.Clear();
                    var v_sections = Util.ReadSections(Common.file);
                    if (v_sections != null)
                    {
                        foreach (string section in v_sections)
                        {
                            // The ACCOUNT section holds the exchange-to-account mapping that
                            // GetAccount reads, not a strategy, so it never becomes a row.
                            if (section == "ACCOUNT")
                                continue;

                            var v_keys = Util.ReadKeys(section, Common.file);
                            if (v_keys != null)
                            {
                                string v_name = "";
                                string v_symbol = "";
                                string v_qty = "";
                                string v_setqty = "";
                                string v_pricetype = "";
                                string v_sliced = "";
                                foreach (string key in v_keys)
                                {
                                    if (key == "Name")
                                    {
                                        v_name = Util.ReadString(section, key, "", Common.file);
                                        continue;
                                    }
                                    if (key == "Symbol")
                                    {
                                        // Symbol and Qty are read with the same extra encoding and
                                        // size arguments that SendOrder uses for these two keys.
                                        v_symbol = Util.ReadString(section, key, "", Common.file, "utf-8", 1024 * 20);
                                        continue;
                                    }
                                    if (key == "Qty")
                                    {
                                        v_qty = Util.ReadString(section, key, "", Common.file, "utf-8", 1024 * 20);
                                        continue;
                                    }
                                    if (key == "SetQty")
                                    {
                                        v_setqty = Util.ReadString(section, key, "", Common.file);
                                        continue;
                                    }
                                    if (key == "PriceType")
                                    {
                                        v_pricetype = Util.ReadString(section, key, "", Common.file);
                                        continue;
                                    }
                                    if (key == "Sliced")
                                    {
                                        v_sliced = Util.ReadString(section, key, "", Common.file);
                                        continue;
                                    }
                                }
                                if (!string.IsNullOrEmpty(v_name) && !string.IsNullOrEmpty(v_symbol) && !string.IsNullOrEmpty(v_qty))
                                {

                                    int v_intSetQty = 1;
                                    int.TryParse(v_setqty, out v_intSetQty);
                                    // A parsed zero or negative SetQty is also forced to 1, as in
                                    // the single-item path and at send time.
                                    if (v_intSetQty <= 0)
                                    {
                                        v_intSetQty = 1;
                                    }
                                    int v_intPriceType = 0;
                                    int.TryParse(v_pricetype, out v_intPriceType);

                                    StrategyItem item = new StrategyItem(viewModel, section, v_name, v_symbol, v_qty, v_intSetQty, v_intPriceType, v_sliced);

                                    // Here the collection is changed directly, with no Dispatcher
                                    // call; this path is reached from UserControl_Loaded.
                                    viewModel.strategyItems.Add(item);
                                    SubSymbols(item);
                                }
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// 訂閱側單報價
        /// </summary>
        /// <param name="item"></param>
        void SubSymbols(StrategyItem? item = null)
        {
            // Each call starts its own new thread and returns without waiting, so the view model's
            // subscribe work runs off the caller's thread; with no item, null is passed on to the
            // view model.
            new Thread(new ThreadStart(() =>
            {
                viewModel.SubSymbols(item);
            })).Start();
        }

        /// <summary>
        /// 退訂側單報價
        /// </summary>
        void UnSubSymbols(StrategyItem? item = null)
        {
            // Same pattern as SubSymbols: a new thread per call, and null is passed through when
            // no item is given.
            new Thread(new ThreadStart(() =>
            {
                viewModel.UnSubSymbols(item);
            })).Start();
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            // Each row button carries its StrategyItem in Tag; a button with no Tag, or a Tag of
            // another type, does nothing.
            var button = sender as Button;
            if (button.Tag != null)
            {
                if (button.Tag is StrategyItem item)
                {

                    // Publishes a request on the general channel to open the strategy send widget
                    // in the current window rather than a new one, with the strategy's guid as a
                    // JSON parameter and no channel guid attached.
                    OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                    JObject jObject = new JObject();
                    jObject["StrategyGuid"] = item.Guid;
                    args.Param = jObject.ToString(Formatting.None);
                    args.Args = MenuGroupItems.側單設定_傳送;
                    args.SetChannel(EventPlatformChannelEnum.EventPlatFormChannel_General);
                    args.AddNewWindow = false;

                    eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatFormChannel_General).Publish(args);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A channel set by the host before loading is kept; otherwise the control takes the
            // channel it finds itself and subscribes to it.
            if (channel == Guid.Empty)
            {
                SetChannelId(this.TryGetChannel());
            }

            // Called with no guid, so this is a full reload from the file.
            UpdateOrderStrategy();
            //帳號
            viewModel.OnAccountUpdate();

            //判斷是否啟用下拆單
            if (Func.GetAppGlobalPermanentData("Master2_EnableStrategyOrderSliced", "0") == "1")
            {
                // Column index 3 is the slicing column in the grid's XAML order; both it and the
                // slicing settings button follow the same global flag, which SendOrder checks
                // again at send time.
                dataGrid.Columns[3].Visibility = Visibility.Visible;
                btn_slicedSetting.Visibility = Visibility.Visible;
            }
            else
            {
                dataGrid.Columns[3].Visibility = Visibility.Collapsed;
                btn_slicedSetting.Visibility = Visibility.Collapsed;
            }
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button.Tag != null)
            {
                if (button.Tag is StrategyItem item)
                {
                    // The strategy is removed only after the user confirms; closing the dialog
                    // gives a null result, which counts as cancel.
                    DialogWindow dialog = new DialogWindow(false);
                    dialog.txtBlock1.Text = Func.GetResource("StrategySetting.DeleteConfirm", "是否确定删除策略：[NAME]？").ToString().Replace("[NAME]", item.Name);
                    dialog.btn_ok.Content = Func.GetResource("StrategySetting.Delete", "删除").ToString();
                    dialog.Owner = Window.GetWindow(this);
                    dialog.ShowDialog();
                    if (dialog.DialogResult != null && dialog.DialogResult == true)
                    {
                        // Util.WriteString is called for the strategy's section with null key and
                        // value; then the row is removed and its quotes unsubscribed.
                        Util.WriteString(item.Guid, null, null, Common.file);
                        viewModel.strategyItems.Remove(item);
                        UnSubSymbols(item);
                    }
                }
            }

        }

        private void btn_account_Click(object sender, RoutedEventArgs e)
        {
            // Opens the account setting window modally over this view's window, sharing the view
            // model.
            var win = new AccountSettingWindow(viewModel)
            {
                Owner = Window.GetWindow(this),
            };
            win.ShowDialog();
        }

        private void btn_slicedSetting_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call does nothing when the module has no quote service.
            StrategySettingModule.QuoteService?.TopicPublish("App_ShowSlicedSettingWindow", 0);
        }

        private void intUpDown_qty_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter makes the typed multiplier the strategy's SetQty, in the file and on its row.
            if (e.Key == Key.Enter && sender is IntegerUpDown upDown && upDown.DataContext is StrategyItem item && upDown.Value.HasValue)
            {
                Util.WriteString(item.Guid, "SetQty", upDown.Value.Value.ToString(), Common.file);
                // The file is written first and the row second, so a later SendOrder, which reads
                // SetQty from the file, uses the new value.
                item.SetQty = upDown.Value.Value;
            }
        }

        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button.Tag != null)
            {
                if (button.Tag is StrategyItem item)
                {
                    // Side 1 sends each leg in the direction of its signed quantity; Side 2
                    // (btn_sell_Click) sends each leg the opposite way.
                    SendOrder(item, 1);
                }
            }
        }

        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button.Tag != null)
            {
                if (button.Tag is StrategyItem item)
                {
                    SendOrder(item, 2);
                }
            }
        }

        void SendOrder(StrategyItem item, int Side)
        {
            // The row's Name and PriceType come from the in-memory item, while Symbol, Qty and
            // SetQty are read from the file for this guid.
            string v_strategyGuid = item.Guid;
            // Legs and multiplier are re-read from the file at send time.
            string v_symbol = Util.ReadString(v_strategyGuid, "Symbol", "", Common.file, "utf-8", 1024 * 20);
            string v_qty = Util.ReadString(v_strategyGuid, "Qty", "", Common.file, "utf-8", 1024 * 20);
            string v_setqty = Util.ReadString(v_strategyGuid, "SetQty", "", Common.file);
            int v_intSetQty = 1;
            if (!int.TryParse(v_setqty, out v_intSetQty) || v_intSetQty <= 0)
            {
                v_intSetQty = 1;
            }

            // One id for the whole send: every leg's Strategy field and the history section are
            // named guid_id, tying the legs of one click together.
            string hashCodeStr = GetOrderGuid();

            // Symbol and Qty are parallel comma lists, so leg i pairs symbols[i] with qtys[i]. For
            // example, Symbol "A,B" with Qty "1,-2".
            string[] symbols = v_symbol.Split(',');
            string[] qtys = v_qty.Split(',');

            // Every leg's account is checked before any order goes out, so a missing mapping for
            // any leg stops the whole send with a dialog and nothing is sent.
            for (int i = 0; i < symbols.Length; i++)
            {
                string symbol = Common.ConvertFromHOT(symbols[i]);
                var ta = GetAccount(symbol);
                if (ta is null)
                {
                    DialogWindow dialog = new DialogWindow(false);
                    dialog.txtBlock1.Text = Func.GetResource("StrategySetting.SetOrderAccount", "請設定下單账号").ToString().Replace("[NAME]", item.Name);
                    dialog.btn_ok.Content = Func.GetResource("StrategySetting.Close", "关闭").ToString();
                    dialog.Owner = Window.GetWindow(this);
                    dialog.btn_no.Visibility = Visibility.Collapsed;
                    dialog.ShowDialog();
                    return;
                }
            }

            // One timestamp is shared by every leg's history entry and by the SendTime written
            // after the loop.
            string timeStr = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
            for (int i = 0; i < symbols.Length; i++)
            {
                string symbol = symbols[i];
                int qty = 0;
                int.TryParse(qtys[i], out qty);

                string hotsymbol = Common.ConvertFromHOT(symbol);
                var ta = GetAccount(hotsymbol);

                OrderData data = new OrderData();
                data.UserKey3 = "Blocktrader"; //固定字段Blocktrader
                data.Strategy = v_strategyGuid + "_" + hashCodeStr;
                data.BrokerId = ta.BrokerId;
                data.AccountId = ta.AccountId;
                data.Symbol = hotsymbol;
                // The size is the absolute leg quantity times the multiplier. With Qty "1,-2" and
                // SetQty 3, the legs get 3 and 6.
                data.OrderQty = Math.Abs(qty) * v_intSetQty;
                if (Side == 1)
                {
                    // On Buy, a positive leg buys and a negative or zero leg sells. On Sell, the
                    // sides flip. So for Qty "1,-2", Buy gives A BUY and B SELL, while Sell gives
                    // A SELL and B BUY.
                    data.BSType = qty > 0 ? Puzzle.Predefine.Domains.Services.Order.BSType.BUY : Puzzle.Predefine.Domains.Services.Order.BSType.SELL;
                }
                else
                {
                    data.BSType = qty > 0 ? Puzzle.Predefine.Domains.Services.Order.BSType.SELL : Puzzle.Predefine.Domains.Services.Order.BSType.BUY;
                }
                data.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.AUTO;
                // Market (0) and opposite-side (1) pricing are both sent as IOC limit orders
                // priced from the book, on the far side: ASK for a buy, BID for a sell. A price
                // type not listed here keeps OrderData's default order type.
                switch (item.PriceType)
                {
                    case 0:
                        //[市價]市价
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                        if (data.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.BUY)
                        {
                            data.DisplayPrice = "ASK+0T";
                        }
                        else
                        {
                            data.DisplayPrice = "BID+0T";
                        }
                        data.TimeInForce = TimeInForce.IOC;
                        break;
                    case 1:
                        //[对价]对价
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                        if (data.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.BUY)
                        {
                            data.DisplayPrice = "ASK+0T";
                        }
                        else
                        {
                            data.DisplayPrice = "BID+0T";
                        }
                        data.TimeInForce = TimeInForce.IOC;
                        break;
                    // Price types 2 and 3 return from the whole method on the first leg, so no
                    // order is sent and no history is written for that click.
                    case 2:
                        //[限价]最新价
                        return;
                    case 3:
                        //[限价]基准价
                        return;
                    // Type 4 is sent as LimitOnClose with FOK and sets no DisplayPrice.
                    case 4:
                        //LOC：LimitOnClose
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LimitOnClose;
                        data.TimeInForce = TimeInForce.FOK;
                        break;
                }

                //side = 1 => 多单买入 = BUY
                //side = 2 => 多单卖出 = SELL

                #region 判斷使否啟用下拆單
                if (Func.GetAppGlobalPermanentData("Master2_EnableStrategyOrderSliced", "0") == "1")
                {
                    // Slicing applies only when the global flag is on and this row has it enabled;
                    // the setting is looked up per broker, account and symbol as comma-separated
                    // KEY:VALUE entries.
                    if (item.EnableSliced==true)
                    {
                        // -1 means no slice size was found; it stays below 1, so the order goes
                        // out unsliced unless a QTY entry sets it.
                        int cache_qty = -1;
                        string order_sliced_setting = Util.GetSlicedSetting(data.BrokerId, data.AccountId, data.Symbol);
                        if (!string.IsNullOrEmpty(order_sliced_setting))
                        {
                            int slice_type = -1;
                            foreach (string v_slicedata in order_sliced_setting.Split(','))
                            {
                                // Each entry is expected as "KEY:VALUE". An entry with no colon
                                // makes keyValue[1] throw when its key is TYPE or QTY.
                                string[] keyValue = v_slicedata.Split(':');
                                if (keyValue[0] == "TYPE")
                                {
                                    int.TryParse(keyValue[1], out slice_type);
                                    continue;
                                }
                                if (keyValue[0] == "QTY")
                                {
                                    int.TryParse(keyValue[1], out cache_qty);
                                    continue;
                                }
                            }
                            // TYPE 1 treats QTY as a percent of the order size, rounded up. For
                            // example, OrderQty 30 at QTY 15 gives 450, which has a remainder mod
                            // 100, so the result is 4 + 1 = 5, while OrderQty 40 at 25 gives
                            // exactly 10. Any other TYPE uses QTY as the slice size as it stands.
                            if (slice_type == 1)
                            {
                                if (data.OrderQty * cache_qty % 100 != 0)
                                {
                                    cache_qty = data.OrderQty * cache_qty / 100 + 1;
                                }
                                else
                                {
                                    cache_qty = data.OrderQty * cache_qty / 100;
                                }
                            }
                        }
                        // A slice size of 1 or more marks the order with SlicedType 4 and sends
                        // that size as DiscloseQty.
                        if (cache_qty >= 1)
                        {
                            data.SlicedType = 4;
                            data.DiscloseQty = cache_qty;
                        }
                    }
                    
                }
                #endregion

                #region 記錄策略單歷史
                // The history records the price type chosen in the row, not the order type
                // actually sent: 0 is logged as Market and 1 as Auction, although both go out as
                // Limit.
                JObject cache_orderdata = new JObject();
                if (item.PriceType == 0)
                {
                    cache_orderdata["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.Market.ToString();
                }
                else if (item.PriceType == 1)
                {
                    cache_orderdata["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.Auction.ToString();
                }
                else if (item.PriceType == 4)
                {
                    cache_orderdata["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.LimitOnClose.ToString();
                }
                else
                {
                    cache_orderdata["OrderType"] = data.OrderType.ToString();
                }
                cache_orderdata["OpenClose"] = data.OpenClose.ToString();
                cache_orderdata["TimeInForce"] = data.TimeInForce.ToString();
                cache_orderdata["OrderQty"] = data.OrderQty;
                // Side is stored as 1 for BUY and 2 for SELL, based on the leg's final direction
                // rather than the button pressed.
                cache_orderdata["Side"] = (data.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.BUY ? 1 : 2);
                cache_orderdata["SendTime"] = timeStr;

                // One history key per leg, named after the symbol and "broker-account", under the
                // guid_id section. The entry is written before the order is sent, so it exists
                // even if SendOrder throws.
                Util.WriteString(v_strategyGuid + "_" + hashCodeStr, "OrderSetting_" + hotsymbol + "," + ta.BrokerId + "-" + ta.AccountId, cache_orderdata.ToString(Formatting.None), Common.file_history);
                #endregion

                TradeAPI.SendOrder(data);

                commonLogs.Debug(this, $"[NewOrder] Symbol={data.Symbol} BrokerId={data.BrokerId} AccountId={data.AccountId} OrderQty={data.OrderQty} BSType={data.BSType} OrderType={data.OrderType} TimeInForce={data.TimeInForce} OpenClose={data.OpenClose} DisplayPrice={data.DisplayPrice} SlicedType={data.SlicedType} DiscloseQty={data.DiscloseQty} Strategy={data.Strategy}");
                // The update-history command is sent after each leg, at ContextIdle priority on
                // the dispatcher.
                Func.SendMessage(this, MessageType.SendCommand, "", DispatcherPriority.ContextIdle, "StrategyManager.UpdateHistory");

            }
            // Name and SendTime for the history section are written only after every leg has gone
            // out; a return in the loop skips them.
            Util.WriteString(v_strategyGuid + "_" + hashCodeStr, "Name", item.Name, Common.file_history);
            Util.WriteString(v_strategyGuid + "_" + hashCodeStr, "SendTime", timeStr, Common.file_history);
        }

        /// <summary>
        /// Maps a symbol's exchange prefix to a key in the ACCOUNT section, then finds the trading
        /// account whose "BrokerId-AccountId" equals that entry. For example, "TC.F.SHFE..." reads
        /// key SHFE.F. An unknown prefix, an empty entry or no matching account all give null.
        /// </summary>
        TradingAccount GetAccount(string symbol)
        {
            TradingAccount ta = null;
            //從ini讀取劃分的帳號
            string v_fullacc = "";
            if (symbol.StartsWith("TC.S.SSE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "SSE.S", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.SSE") || symbol.StartsWith("TC.O.SSE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "SSE.FO", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.CFFEX"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "CFFEX.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.CFFEX"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "CFFEX.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.S.SZSE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "SZSE.S", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.SZSE") || symbol.StartsWith("TC.O.SZSE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "SZSE.FO", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.SHFE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "SHFE.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.SHFE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "SHFE.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.DCE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "DCE.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.DCE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "DCE.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.CZCE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "CZCE.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.CZCE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "CZCE.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.INE"))
            {
                v_fullacc = Util.ReadString("ACCOUNT", "INE.F", "", Common.file);
            }


            if (!string.IsNullOrEmpty(v_fullacc))
            {
                foreach (var v in Common.list_tradingAccount)
                {
                    if (v.BrokerId + "-" + v.AccountId == v_fullacc)
                    {
                        ta = v;
                        break;
                    }
                }
            }

            return ta;
        }

        private string GetOrderGuid()
        {
            // The instance's hash code followed by the time to the millisecond. For example, hash
            // 12345678 at 09:30:15.123 gives "12345678093015123".
            return this.GetHashCode().ToString() + DateTime.Now.ToString("HHmmssfff");
        }

    }
}
