/*
 * Keeps running strategy-level Greek exposures and combined quotes for the items in strategyItems,
 * fed by quote-service events. SubSymbols and UnSubSymbols record which symbols each item (by
 * Guid) subscribes to, and they reference-count the underlyings of "TC.O" symbols. OnQuoteData and
 * OnGreeksData store the latest values per symbol under lockObj and then arm one of two one-shot
 * timers. About two seconds later, UpdateGreeks or UpdateQuote sums the stored values over each
 * item's legs, scaled by leg quantity times SetQty, and writes the results onto the item as
 * strings. SetServiceEvents must run before any data arrives, and UnSetServiceEvents detaches the
 * same handlers.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategySetting.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace StrategySetting.ViewModels
{
    public class StrategySettingViewModel : BindableBase
    {
        //==========================================================================

        #region Members

        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = StrategySettingModule.CommonLogs;

        /// <summary>
        /// Captured once, when the type is first used. Besides issuing subscriptions, it is the
        /// lock target in SetServiceEvents and UnSetServiceEvents.
        /// </summary>
        private static readonly IQuoteService QuoteAPI = StrategySettingModule.QuoteService;

        /// <summary>
        /// Read only by OnAccountUpdate, to fetch the trading account list.
        /// </summary>
        private static readonly IOrderService TradeAPI = StrategySettingModule.OrderService;
        #endregion

        //==========================================================================

        #region PublicField
        /// <summary>
        /// View
        /// </summary>
        public StrategySettingView view;

        /// <summary>
        /// Backing field for Message. SetProperty raises PropertyChanged only when the new value
        /// differs from it.
        /// </summary>
        string _message;
        /// <summary>
        /// 訊息
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { this.SetProperty(ref this._message, value); }
        }

        /// <summary>
        /// The timer callbacks rewrite the totals on these items. The null-argument forms of
        /// SubSymbols and UnSubSymbols walk this collection, so an item must still be in it for
        /// those forms to reach it.
        /// </summary>
        public ObservableCollection<StrategyItem> strategyItems = new ObservableCollection<StrategyItem>();

        /// <summary>
        /// Maps an item's Guid to the symbols already subscribed on its behalf. OnQuoteData and
        /// OnGreeksData keep a symbol's values only if it appears here, and SubSymbols uses it so
        /// it never subscribes the same symbol twice for one item.
        /// </summary>
        private Dictionary<string, List<string>> dict_guid_sub_symbol = new Dictionary<string, List<string>>();
        /// <summary>
        /// Number of subscribed "TC.O" legs per underlying. The underlying is subscribed when its
        /// count goes from 0 to 1 and unsubscribed when it drops back to 0. Example: two legs on
        /// the same underlying give a count of 2 and only one SubSymbol call.
        /// </summary>
        private Dictionary<string, int> dict_underlying_sub_count = new Dictionary<string, int>();
        /// <summary>
        /// Last TradingPrice for each counted underlying; the gamma exposure uses its square.
        /// </summary>
        private Dictionary<string, long> dict_underlying_price = new Dictionary<string, long>();
        /// <summary>
        /// Raw Greek values per symbol as received, with long.MinValue stored as 0. UpdateGreeks
        /// divides them by 10^10.
        /// </summary>
        private Dictionary<string, long> dict_symbol_delta = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_gamma = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_theta = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_vega = new Dictionary<string, long>();

        /// <summary>
        /// Raw bid and ask per tracked symbol, with long.MinValue stored as 0. UpdateQuote divides
        /// them by 10^10.
        /// </summary>
        private Dictionary<string, long> dict_symbol_bid = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_ask = new Dictionary<string, long>();
        /// <summary>
        /// Book volumes per symbol, with negative values stored as 0.
        /// </summary>
        private Dictionary<string, int> dict_symbol_bidVolume = new Dictionary<string, int>();
        private Dictionary<string, int> dict_symbol_askVolume = new Dictionary<string, int>();

        /// <summary>
        /// Theory value kept as the received string and parsed only when UpdateQuote sums it, so a
        /// string that does not parse adds nothing.
        /// </summary>
        private Dictionary<string, string> dict_symbol_theory = new Dictionary<string, string>();

        /// <summary>
        /// One-shot timers that are null while no recompute is pending. Each callback disposes and
        /// clears its own timer, so the next Start call arms a fresh one.
        /// </summary>
        private System.Threading.Timer greeksTimer;
        private System.Threading.Timer quoteTimer;
        /// <summary>
        /// Guards the subscription maps and the values kept per symbol, between the subscription
        /// calls, the quote and Greeks handlers and the timer callbacks.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// Used only as pending flags: any entry means at least one update arrived since the last
        /// recompute. The contents are never read.
        /// </summary>
        private Queue<string> greeksQueue = new Queue<string>();
        private Queue<string> quoteQueue = new Queue<string>();
        #endregion


        //==========================================================================

        #region Constructors

        /// <summary>
        /// 初始化
        /// </summary> 
        public StrategySettingViewModel()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Attaches the handlers and subscribes the "App_MarginIsInteger" topic, so OnSetTopic
        /// hears changes to the display format. Each call adds another copy of every handler, so
        /// calls should pair one-to-one with UnSetServiceEvents.
        /// </summary>
        public void SetServiceEvents()
        {
            lock (QuoteAPI)
            {
                StrategySettingModule.QuoteService.OnInitialized += new Action(OnInitialized);
                StrategySettingModule.QuoteService.OnQuoteData += new Action<string, Puzzle.Predefine.Domains.Services.Quote.QuoteData>(OnQuoteData);
                StrategySettingModule.QuoteService.OnGreeksData += new Action<string, Puzzle.Predefine.Domains.Services.Quote.GreeksData>(OnGreeksData);
                StrategySettingModule.QuoteService.OnSetTopic += new Action<string, int, string, object>(OnSetTopic);

                StrategySettingModule.QuoteService.TopicSub("App_MarginIsInteger");
            }

            lock (StrategySettingModule.SymbolInfoService)
            {
                StrategySettingModule.SymbolInfoService.SymbolInfoUpdate += new Action(SymbolInfoService_SymbolInfoUpdate);
            }

            lock (StrategySettingModule.OrderService)
            {
                StrategySettingModule.OrderService.OnAccountUpdate += new Action(OnAccountUpdate);
            }
        }
        /// <summary>
        /// Mirrors SetServiceEvents. Removing a freshly built delegate works because delegate
        /// equality compares target and method, so it detaches the instance added there.
        /// </summary>
        public void UnSetServiceEvents()
        {
            lock (QuoteAPI)
            {
                StrategySettingModule.QuoteService.TopicUnsub("App_MarginIsInteger");

                StrategySettingModule.QuoteService.OnInitialized -= new Action(OnInitialized);
                StrategySettingModule.QuoteService.OnQuoteData -= new Action<string, Puzzle.Predefine.Domains.Services.Quote.QuoteData>(OnQuoteData);
                StrategySettingModule.QuoteService.OnGreeksData -= new Action<string, Puzzle.Predefine.Domains.Services.Quote.GreeksData>(OnGreeksData);
                StrategySettingModule.QuoteService.OnSetTopic -= new Action<string, int, string, object>(OnSetTopic);
            }

            lock (StrategySettingModule.SymbolInfoService)
            {
                StrategySettingModule.SymbolInfoService.SymbolInfoUpdate -= new Action(SymbolInfoService_SymbolInfoUpdate);
            }

            lock (StrategySettingModule.OrderService)
            {
                StrategySettingModule.OrderService.OnAccountUpdate -= new Action(OnAccountUpdate);
            }
        }

        private void OnInitialized()
        {
        }

        /// <summary>
        /// Uses quote.Symbol rather than the symbol argument. If the symbol is a leg of any tracked
        /// item, its bid, ask and volumes are stored and the quote timer is armed. If it is also a
        /// counted underlying, its TradingPrice is stored and the Greeks timer is armed as well.
        /// Quotes for symbols in neither map are dropped.
        /// </summary>
        private void OnQuoteData(string symbol, Puzzle.Predefine.Domains.Services.Quote.QuoteData quote)
        {
            lock (lockObj)
            {
                bool doUpdate = false;

                List<string> list_guid = dict_guid_sub_symbol.Keys.ToList();

                foreach (string guid in list_guid)
                {
                    // One matching Guid is enough, since all items share the per-symbol maps.
                    if (dict_guid_sub_symbol[guid].Contains(quote.Symbol))
                    {
                        doUpdate = true;

                        // long.MinValue is treated as no value, so 0 is stored and the later sums
                        // get no huge negative term.
                        dict_symbol_bid[quote.Symbol] = (quote.Bid == long.MinValue) ? 0 : quote.Bid;
                        dict_symbol_ask[quote.Symbol] = (quote.Ask == long.MinValue) ? 0 : quote.Ask;
                        dict_symbol_bidVolume[quote.Symbol] = (quote.BidVolume < 0) ? 0 : quote.BidVolume;
                        dict_symbol_askVolume[quote.Symbol] = (quote.AskVolume < 0) ? 0 : quote.AskVolume;

                        StartQuoteTimer();
                        break;
                    }
                }

                // Being a counted underlying alone still counts as an update, even when the symbol
                // is not a leg of any item.
                if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
                {
                    doUpdate = true;
                }

                if (doUpdate == false)
                    return;

                if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
                {
                    dict_underlying_price[quote.Symbol] = quote.TradingPrice;
                    StartGreeksTimer();
                }
            }
        }

        /// <summary>
        /// For a tracked symbol, stores the theory string and arms the quote timer, because
        /// UpdateQuote is the method that sums theory. It then stores the four Greeks and arms the
        /// Greeks timer. Data for untracked symbols returns before anything is stored.
        /// </summary>
        private void OnGreeksData(string symbol, Puzzle.Predefine.Domains.Services.Quote.GreeksData greeks)
        {
            lock (lockObj)
            {
                bool doUpdate = false;

                List<string> list_guid = dict_guid_sub_symbol.Keys.ToList();
                foreach (string guid in list_guid)
                {
                    if (dict_guid_sub_symbol[guid].Contains(greeks.Symbol))
                    {
                        doUpdate = true;

                        dict_symbol_theory[greeks.Symbol] = greeks.TheoryString;

                        StartQuoteTimer();
                        break;
                    }
                }

                foreach (string guid in list_guid)
                {
                    if (dict_guid_sub_symbol[guid].Contains(greeks.Symbol))
                    {
                        doUpdate = true;
                        break;
                    }
                }

                if (doUpdate == false)
                    return;

                // long.MinValue is stored as 0, so the exposure sums treat a missing Greek as no
                // contribution.
                dict_symbol_delta[greeks.Symbol] = (greeks.Delta == long.MinValue) ? 0 : greeks.Delta;
                dict_symbol_gamma[greeks.Symbol] = (greeks.Gamma == long.MinValue) ? 0 : greeks.Gamma;
                dict_symbol_theta[greeks.Symbol] = (greeks.Theta == long.MinValue) ? 0 : greeks.Theta;
                dict_symbol_vega[greeks.Symbol] = (greeks.Vega == long.MinValue) ? 0 : greeks.Vega;

                StartGreeksTimer();
            }
        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {
        }

        /// <summary>
        /// With an item, subscribes only that item's legs; with null, walks every item in
        /// strategyItems. A symbol already listed under the item's Guid is skipped, but a symbol
        /// shared by two items is subscribed once per item. An exception is logged and swallowed,
        /// and anything recorded before it stays in place.
        /// </summary>
        public void SubSymbols(StrategyItem item = null)
        {
            try
            {
                if (item != null)
                {
                    lock (lockObj)
                    {
                        if (!dict_guid_sub_symbol.ContainsKey(item.Guid))
                        {
                            dict_guid_sub_symbol[item.Guid] = new List<string>();
                        }

                        foreach (string symbol in item.dict_SymbolQty.Keys.ToList())
                        {
                            if (!dict_guid_sub_symbol[item.Guid].Contains(symbol))
                            {
                                dict_guid_sub_symbol[item.Guid].Add(symbol);

                                // Each new leg gets both a quote subscription and a Greeks
                                // subscription. UnSubSymbols undoes both for every listed symbol.
                                QuoteAPI.SubSymbol(symbol);

                                QuoteAPI.SubGreeks(symbol, "");

                                if (symbol.StartsWith("TC.O"))
                                {
                                    // The underlying comes from instrument info. Its reference
                                    // count controls the single subscription shared by all legs on
                                    // it.
                                    string underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", symbol);

                                    if (!dict_underlying_sub_count.ContainsKey(underlying))
                                    {
                                        dict_underlying_sub_count[underlying] = 0;
                                    }

                                    if (dict_underlying_sub_count[underlying] == 0)
                                    {
                                        QuoteAPI.SubSymbol(underlying);
                                    }

                                    dict_underlying_sub_count[underlying]++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    lock (lockObj)
                    {
                        foreach (StrategyItem _item in strategyItems)
                        {
                            if (!dict_guid_sub_symbol.ContainsKey(_item.Guid))
                            {
                                dict_guid_sub_symbol[_item.Guid] = new List<string>();
                            }

                            foreach (string symbol in _item.dict_SymbolQty.Keys.ToList())
                            {
                                if (!dict_guid_sub_symbol[_item.Guid].Contains(symbol))
                                {
                                    dict_guid_sub_symbol[_item.Guid].Add(symbol);

                                    QuoteAPI.SubSymbol(symbol);

                                    QuoteAPI.SubGreeks(symbol, "");

                                    if (symbol.StartsWith("TC.O"))
                                    {
                                        string underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", symbol);

                                        if (!dict_underlying_sub_count.ContainsKey(underlying))
                                        {
                                            dict_underlying_sub_count[underlying] = 0;
                                        }

                                        if (dict_underlying_sub_count[underlying] == 0)
                                        {
                                            QuoteAPI.SubSymbol(underlying);
                                        }

                                        dict_underlying_sub_count[underlying]++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Undoes SubSymbols for one item or, with null, for every item still in strategyItems,
        /// then drops each handled Guid entry. Call it before removing an item from strategyItems;
        /// otherwise the null form no longer finds the item and its subscriptions stay open.
        /// </summary>
        public void UnSubSymbols(StrategyItem item = null)
        {
            try
            {
                if (item != null)
                {
                    lock (lockObj)
                    {
                        if (dict_guid_sub_symbol.ContainsKey(item.Guid))
                        {
                            foreach (string symbol in dict_guid_sub_symbol[item.Guid])
                            {
                                QuoteAPI.UnSubSymbol(symbol);

                                QuoteAPI.UnSubGreeks(symbol, "");

                                if (symbol.StartsWith("TC.O"))
                                {
                                    string underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", symbol);

                                    if (dict_underlying_sub_count.ContainsKey(underlying))
                                    {
                                        // The count never goes below 0. Example: with a count of
                                        // 2, removing the first leg leaves 1 and the underlying
                                        // stays subscribed; removing the second leaves 0 and the
                                        // underlying is unsubscribed.
                                        if (dict_underlying_sub_count[underlying] > 0)
                                        {
                                            dict_underlying_sub_count[underlying]--;
                                        }

                                        if (dict_underlying_sub_count[underlying] == 0)
                                        {
                                            QuoteAPI.UnSubSymbol(underlying);
                                        }
                                    }
                                }
                            }

                            dict_guid_sub_symbol.Remove(item.Guid);
                        }
                    }

                }
                else
                {
                    lock (lockObj)
                    {
                        foreach (StrategyItem _item in strategyItems.ToList())
                        {
                            if (dict_guid_sub_symbol.ContainsKey(_item.Guid))
                            {
                                foreach (string symbol in dict_guid_sub_symbol[_item.Guid])
                                {
                                    QuoteAPI.UnSubSymbol(symbol);

                                    QuoteAPI.UnSubGreeks(symbol, "");

                                    if (symbol.StartsWith("TC.O"))
                                    {
                                        string underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", symbol);

                                        if (dict_underlying_sub_count.ContainsKey(underlying))
                                        {
                                            if (dict_underlying_sub_count[underlying] > 0)
                                            {
                                                dict_underlying_sub_count[underlying]--;
                                            }

                                            if (dict_underlying_sub_count[underlying] == 0)
                                            {
                                                QuoteAPI.UnSubSymbol(underlying);
                                            }
                                        }
                                    }
                                }

                                dict_guid_sub_symbol.Remove(_item.Guid);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Coalesces bursts of updates. Every call marks work pending, but only a call made while
        /// no timer is armed starts one, which fires once after 2000 ms with period 0. Many updates
        /// within two seconds therefore produce a single recompute.
        /// </summary>
        public void StartGreeksTimer()
        {
            greeksQueue.Enqueue("1");

            if (greeksTimer == null)
            {
                greeksTimer = new System.Threading.Timer(new System.Threading.TimerCallback(UpdateGreeks), null, 2000, 0);
            }
        }

        /// <summary>
        /// The timer is cleared first, so events arriving during the recompute arm a new timer
        /// instead of being lost. An empty queue means nothing arrived, and the callback returns.
        /// </summary>
        private void UpdateGreeks(object state)
        {
            if (greeksTimer != null)
            {
                greeksTimer.Dispose();
                greeksTimer = null;
            }

            if (greeksQueue.Count > 0)
            {
                greeksQueue.Clear();
            }
            else
            {
                return;
            }

            // A value of "1" selects whole-number formatting below; anything else, including the
            // "0" default, keeps decimals via "N".
            string isInteger = I4Framework.Func.GetAppGlobalPermanentData("MarginIsInteger", "0");

            lock (lockObj)
            foreach (StrategyItem item in strategyItems.ToList())
            {
                decimal delta = 0;
                decimal gamma = 0;
                decimal theta = 0;
                decimal vega = 0;

                List<string> list_symbols = item.dict_SymbolQty.Keys.ToList();

                foreach (string symbol in list_symbols)
                {
                    // The effective leg quantity is the leg quantity times SetQty. Example: leg
                    // quantity -1 with SetQty 3 gives -3.
                    int qty = item.dict_SymbolQty[symbol];

                    string strPointValue = TCoreAPI.Util.GetSingleInstrumentInfo("6", symbol); //合約乘數

                    // pointValue falls back to 1 when the instrument info does not parse as a
                    // decimal.
                    decimal pointValue = decimal.One;
                    if (!decimal.TryParse(strPointValue, out pointValue))
                    {
                        pointValue = decimal.One;
                    }

                    qty = qty * item.SetQty;

                    // Non-"TC.O" legs contribute only delta, counted as 1 per unit. Example:
                    // pointValue 200 and qty 3 add 600.
                    if (!symbol.StartsWith("TC.O"))
                    {
                        //非選擇權 Delta 曝險 = 1 * PointValue * qty
                        delta += 1 * pointValue * qty;
                    }
                    else
                    {
                        // A leg with no stored Greek yet adds nothing rather than zeroing the
                        // total. Delta example: a stored 500,000,000,000 divided by 10^10 and then
                        // by 100 gives 0.5; with pointValue 50 and qty 2, it adds 50.
                        long _delta = 0;
                        if (dict_symbol_delta.TryGetValue(symbol, out _delta))
                        {
                            //Delta 曝險 = 選擇權 Delta * PointValue * qty
                            delta += (_delta * pointValue / 10000000000 / 100 * qty);
                        }

                        long _theta = 0;
                        if (dict_symbol_theta.TryGetValue(symbol, out _theta))
                        {
                            //Theta 曝險 = 選擇權 Theta * PointValue * qty
                            theta += (_theta * pointValue / 10000000000 * qty);
                        }

                        long _vega = 0;
                        if (dict_symbol_vega.TryGetValue(symbol, out _vega))
                        {
                            //Vega 曝險 = 選擇權 Vega * PointValue * qty
                            vega += (_vega * pointValue / 10000000000 * qty);
                        }

                        // Gamma needs both the leg's gamma and its underlying's price. Example: a
                        // price of 200,000,000,000,000 becomes 20,000, times 0.01 is 200, squared
                        // is 40,000. A gamma of 100,000,000 with pointValue 50 and qty 2 gives 0.5
                        // × 0.01 × 50 × 2 = 0.5, and times 40,000 that is 20,000.
                        string _underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", symbol);
                        long _gamma = 0;
                        if (dict_underlying_price.ContainsKey(_underlying) && dict_symbol_gamma.TryGetValue(symbol, out _gamma))
                        {
                            //Gamma 曝險 = 0.5 * 選擇權 Gamma * PointValue * qty * (標的價格 x 1%) ^ 2
                            gamma += (0.5M * _gamma * pointValue / 10000000000 * qty * ((decimal)dict_underlying_price[_underlying] / 10000000000 * 0.01M) * ((decimal)dict_underlying_price[_underlying] / 10000000000 * 0.01M));
                        }
                    }
                }

                // The output follows the current culture. For example, 1234.567 shows as 1,235
                // under "N0" and as 1,234.57 under "N" in an English culture.
                if (isInteger == "1")
                {
                    item.Delta = delta.ToString("N0");
                    item.Gamma = gamma.ToString("N0");
                    item.Theta = theta.ToString("N0");
                    item.Vega = vega.ToString("N0");
                }
                else
                {
                    item.Delta = delta.ToString("N");
                    item.Gamma = gamma.ToString("N");
                    item.Theta = theta.ToString("N");
                    item.Vega = vega.ToString("N");
                }
            }
        }

        /// <summary>
        /// Same coalescing as StartGreeksTimer, but with its own queue and timer, so quote and
        /// Greeks recomputes run independently.
        /// </summary>
        public void StartQuoteTimer()
        {
            quoteQueue.Enqueue("1");

            if (quoteTimer == null)
            {
                quoteTimer = new System.Threading.Timer(new System.Threading.TimerCallback(UpdateQuote), null, 2000, 0);
            }
        }

        /// <summary>
        /// Clears its timer and pending flag the same way UpdateGreeks does, and returns when
        /// nothing is pending.
        /// </summary>
        private void UpdateQuote(object state)
        {
            if (quoteTimer != null)
            {
                quoteTimer.Dispose();
                quoteTimer = null;
            }

            if (quoteQueue.Count > 0)
            {
                quoteQueue.Clear();
            }
            else
            {
                return;
            }

            string isInteger = I4Framework.Func.GetAppGlobalPermanentData("MarginIsInteger", "0");

            // Iterates a copy, since strategies are added and removed on the UI thread.
            lock (lockObj)
            foreach (StrategyItem item in strategyItems.ToList())
            {
                decimal bid = 0;
                decimal ask = 0;
                int bidVolume = 0;
                int askVolume = 0;
                decimal theory = 0;

                List<string> list_symbols = item.dict_SymbolQty.Keys.ToList();

                foreach (string symbol in list_symbols)
                {
                    // Bid and ask are divided by 10^10 and weighted by the signed qty. Example: a
                    // stored bid of 25,000,000,000 with qty 2 adds 5. Volumes are summed without
                    // qty, and theory is weighted by qty but not rescaled.
                    int qty = item.dict_SymbolQty[symbol];

                    qty = qty * item.SetQty;

                    long _bid = 0;
                    if (dict_symbol_bid.TryGetValue(symbol, out _bid))
                    {
                        //bid 報價 = bid * 單位比例 * 下單單位
                        bid += ((decimal)_bid / 10000000000 * qty);
                    }

                    long _ask = 0;
                    if (dict_symbol_ask.TryGetValue(symbol, out _ask))
                    {
                        //ask 報價 = ask * 單位比例 * 下單單位
                        ask += ((decimal)_ask / 10000000000 * qty);
                    }

                    int _bidVolume = 0;
                    if (dict_symbol_bidVolume.TryGetValue(symbol, out _bidVolume))
                    {
                        bidVolume += _bidVolume;//取得買單數量
                    }

                    int _askVolume = 0;
                    if (dict_symbol_askVolume.TryGetValue(symbol, out _askVolume))
                    {
                        askVolume += _askVolume;//取得賣單數量
                    }

                    string _theory;
                    if (dict_symbol_theory.TryGetValue(symbol, out _theory))
                    {
                        decimal d_theory;
                        if (decimal.TryParse(_theory, out d_theory))
                        {
                            theory += (d_theory * qty);
                        }
                    }
                }

                // Bid, Ask and Theory use the default decimal ToString, so unlike the Greeks they
                // do not follow the MarginIsInteger setting.
                item.Bid = bid.ToString();
                item.Ask = ask.ToString();
                item.Theory = theory.ToString();
                item.BidVolume = bidVolume;
                item.AskVolume = askVolume;

            }
        }


        /// <summary>
        /// Rebuilds Common.list_tradingAccount from scratch on every account update. It skips
        /// Aggregated accounts and keeps only the first account for each BrokerId and AccountId
        /// pair. Example: two entries sharing both IDs leave one in the list.
        /// </summary>
        public void OnAccountUpdate()
        {
            Common.list_tradingAccount.Clear();

            var trading_accounts = TradeAPI.GetTradingAccount().ToList();

            foreach (Puzzle.Predefine.Domains.Services.Order.TradingAccount account in trading_accounts)
            {
                if (account.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.Aggregated)
                {
                    continue;
                }

                bool duplicated = false;

                // Linear scan over the accounts added so far in this rebuild.
                foreach (Puzzle.Predefine.Domains.Services.Order.TradingAccount _account in Common.list_tradingAccount)
                {
                    if (_account.BrokerId == account.BrokerId && _account.AccountId == account.AccountId)
                    {
                        duplicated = true;
                        break;
                    }
                }

                if (duplicated == false)
                {
                    Common.list_tradingAccount.Add(account);
                }
            }
        }

        /// <summary>
        /// Only the topic name is checked. The timer callbacks read the new value later through
        /// GetAppGlobalPermanentData, so here both recomputes are simply re-armed to refresh the
        /// displayed values.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            if (strTopic == "App_MarginIsInteger")
            {
                StartQuoteTimer();
                StartGreeksTimer();
            }
        }

        #endregion
    }
}
