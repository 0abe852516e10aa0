using Prism.Mvvm;
using System.Collections.Generic;

namespace StrategySetting.ViewModels
{
    /// <summary>
    /// One strategy of OrderStrategy.ini: its legs, its settings and its live totals.
    /// </summary>
    public class StrategyItem : BindableBase
    {
        public string Guid { get; }

        public string Name { get; }

        public int PriceType { get; }

        /// <summary>
        /// Each leg symbol with its signed ratio.
        /// </summary>
        public Dictionary<string, int> dict_SymbolQty = new Dictionary<string, int>();

        int _setQty;
        /// <summary>
        /// 倍數, the multiplier of every leg's ratio.
        /// </summary>
        public int SetQty
        {
            get { return _setQty; }
            set { this.SetProperty(ref this._setQty, value); }
        }

        bool _enableSliced;
        public bool EnableSliced
        {
            get { return _enableSliced; }
            set { this.SetProperty(ref this._enableSliced, value); }
        }

        string _delta, _gamma, _theta, _vega, _bid, _ask, _theory;
        int _bidVolume, _askVolume;

        public string Delta { get { return _delta; } set { this.SetProperty(ref this._delta, value); } }
        public string Gamma { get { return _gamma; } set { this.SetProperty(ref this._gamma, value); } }
        public string Theta { get { return _theta; } set { this.SetProperty(ref this._theta, value); } }
        public string Vega { get { return _vega; } set { this.SetProperty(ref this._vega, value); } }
        public string Bid { get { return _bid; } set { this.SetProperty(ref this._bid, value); } }
        public string Ask { get { return _ask; } set { this.SetProperty(ref this._ask, value); } }
        public string Theory { get { return _theory; } set { this.SetProperty(ref this._theory, value); } }
        public int BidVolume { get { return _bidVolume; } set { this.SetProperty(ref this._bidVolume, value); } }
        public int AskVolume { get { return _askVolume; } set { this.SetProperty(ref this._askVolume, value); } }

        /// <summary>
        /// symbol and qty are parallel comma lists: leg i takes the i-th ratio. sliced is the
        /// section's "Sliced" flag, "1" or "0".
        /// </summary>
        public StrategyItem(StrategySettingViewModel viewModel, string guid, string name, string symbol, string qty, int setQty, int priceType, string sliced)
        {
            Guid = guid;
            Name = name;
            SetQty = setQty;
            PriceType = priceType;
            EnableSliced = sliced == "1";

            string[] symbols = symbol.Split(',');
            string[] qtys = qty.Split(',');
            for (int i = 0; i < symbols.Length; i++)
            {
                int legQty = 0;
                int.TryParse(qtys[i], out legQty);
                dict_SymbolQty[symbols[i]] = legQty;
            }
        }
    }
}
