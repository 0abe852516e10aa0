// Stand-in for the host terminal's quote service. It counts the subscriptions of each symbol, of
// each symbol's Greeks and of each topic; the host side pushes quotes and Greeks, which reach the
// handlers only while their symbol is subscribed, and a published topic reaches them only while it
// is subscribed.
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>Prices are fixed-point, scaled by 10,000,000,000; long.MinValue marks a missing one.</summary>
    public class QuoteData
    {
        public string Symbol { get; set; }
        public long Bid { get; set; }
        public long Ask { get; set; }
        public long TradingPrice { get; set; }
        public int BidVolume { get; set; }
        public int AskVolume { get; set; }
    }

    /// <summary>Greeks are fixed-point, scaled by 10,000,000,000; long.MinValue marks a missing one.</summary>
    public class GreeksData
    {
        public string Symbol { get; set; }
        public long Delta { get; set; }
        public long Gamma { get; set; }
        public long Theta { get; set; }
        public long Vega { get; set; }
        public string TheoryString { get; set; }
    }
}

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    public interface IQuoteService
    {
        event Action OnInitialized;
        event Action<string, QuoteData> OnQuoteData;
        event Action<string, GreeksData> OnGreeksData;
        event Action<string, int, string, object> OnSetTopic;

        void TopicSub(string topic);
        void TopicUnsub(string topic);
        void TopicPublish(string topic, int lParam);
        void SubSymbol(string symbol);
        void UnSubSymbol(string symbol);
        void SubGreeks(string symbol, string param);
        void UnSubGreeks(string symbol, string param);
    }

    public class QuoteService : IQuoteService
    {
        public event Action OnInitialized;
        public event Action<string, QuoteData> OnQuoteData;
        public event Action<string, GreeksData> OnGreeksData;
        public event Action<string, int, string, object> OnSetTopic;

        private readonly Dictionary<string, int> symbols = new Dictionary<string, int>();
        private readonly Dictionary<string, int> greeks = new Dictionary<string, int>();
        private readonly Dictionary<string, int> topics = new Dictionary<string, int>();

        public void TopicSub(string topic) => Count(topics, topic, 1);
        public void TopicUnsub(string topic) => Count(topics, topic, -1);
        public void SubSymbol(string symbol) => Count(symbols, symbol, 1);
        public void UnSubSymbol(string symbol) => Count(symbols, symbol, -1);
        public void SubGreeks(string symbol, string param) => Count(greeks, symbol, 1);
        public void UnSubGreeks(string symbol, string param) => Count(greeks, symbol, -1);

        public void TopicPublish(string topic, int lParam)
        {
            if (TopicCount(topic) > 0)
                OnSetTopic?.Invoke(topic, lParam, "", null);
        }

        // The host side.
        public int SymbolCount(string symbol) => Count(symbols, symbol, 0);
        public int GreeksCount(string symbol) => Count(greeks, symbol, 0);
        public int TopicCount(string topic) => Count(topics, topic, 0);

        public void PushQuote(QuoteData quote)
        {
            if (SymbolCount(quote.Symbol) > 0)
                OnQuoteData?.Invoke(quote.Symbol, quote);
        }

        public void PushGreeks(GreeksData data)
        {
            if (GreeksCount(data.Symbol) > 0)
                OnGreeksData?.Invoke(data.Symbol, data);
        }

        private static int Count(Dictionary<string, int> counts, string key, int change)
        {
            lock (counts)
            {
                counts.TryGetValue(key, out int count);
                counts[key] = Math.Max(0, count + change);
                return counts[key];
            }
        }
    }
}
