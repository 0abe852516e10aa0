using Puzzle.Predefine.Domains.Services.Order;
using System.Collections.Generic;
using TCoreAPI;

namespace StrategySetting
{
    public static class Common
    {
        /// <summary>
        /// OrderStrategy.ini, the strategies and the ACCOUNT section.
        /// </summary>
        public static string file;

        /// <summary>
        /// OrderStrategyHistory.ini, the orders sent.
        /// </summary>
        public static string file_history;

        /// <summary>
        /// The host's trading accounts, rebuilt on each account update.
        /// </summary>
        public static List<TradingAccount> list_tradingAccount = new List<TradingAccount>();

        /// <summary>
        /// A symbol ending in ".HOT" is the host's continuous contract and becomes the contract it
        /// currently stands for. Any other symbol comes back as it is.
        /// </summary>
        public static string ConvertFromHOT(string symbol)
        {
            if (symbol.EndsWith(".HOT"))
            {
                return Util.GetSingleInstrumentInfo("HotContract", symbol);
            }

            return symbol;
        }
    }
}
