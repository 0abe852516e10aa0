/*
 * Drives StrategyItem through the view model. The tests check how subscribing and unsubscribing
 * legs changes the quote service's per-symbol counts, and how Greeks and quote totals come out of
 * pushed data. Each test builds items from comma-separated legs and ratios plus a multiplier,
 * hooks service events and pushes values scaled by Host.Scale. It then waits with Host.WaitTotals
 * for a displayed field to fill and unhooks before asserting.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Services.Quote;
using StrategySetting.ViewModels;
using System.Globalization;
using TCoreAPI;
using Xunit;

namespace StrategySetting.Tests
{
    public class StrategyItemTests
    {
        [Fact]
        public void LegsAreSubscribedOncePerStrategyAndTheUnderlyingWhileAnOptionNeedsIt()
        {
            const string option = "TC.O.SSE.510050.C.2701.M3000", future = "TC.F.CFFEX.IH.2701", underlying = "TC.S.SSE.510050";
            // Registering the option's underlying makes subscribing the option also subscribe the
            // underlying.
            Util.SetInstrumentInfo("Underlying", option, underlying);
            StrategySettingViewModel viewModel = Host.NewViewModel();
            StrategyItem withFuture = new StrategyItem(viewModel, "sub-1", "hedged", option + "," + future, "1,-1", 1, 0, "0");
            StrategyItem optionOnly = new StrategyItem(viewModel, "sub-2", "call", option, "1", 1, 0, "0");

            viewModel.SubSymbols(withFuture);
            viewModel.SubSymbols(optionOnly);
            // Subscribing withFuture again leaves the counts as they were, so the option's count
            // of 2 comes from the two strategies, not from the repeat.
            viewModel.SubSymbols(withFuture);
            Assert.Equal(2, Host.Quotes.SymbolCount(option));
            Assert.Equal(2, Host.Quotes.GreeksCount(option));
            Assert.Equal(1, Host.Quotes.SymbolCount(future));
            Assert.Equal(1, Host.Quotes.GreeksCount(future));
            Assert.Equal(1, Host.Quotes.SymbolCount(underlying));

            // Dropping withFuture releases the future entirely, but the option and its underlying
            // stay because optionOnly still holds the option.
            viewModel.UnSubSymbols(withFuture);
            Assert.Equal(1, Host.Quotes.SymbolCount(option));
            Assert.Equal(0, Host.Quotes.SymbolCount(future));
            Assert.Equal(0, Host.Quotes.GreeksCount(future));
            Assert.Equal(1, Host.Quotes.SymbolCount(underlying));

            // The underlying is released only once no strategy holds the option.
            viewModel.UnSubSymbols(optionOnly);
            Assert.Equal(0, Host.Quotes.SymbolCount(option));
            Assert.Equal(0, Host.Quotes.SymbolCount(underlying));
        }

        [Fact]
        public void GreeksTotalsFollowTheWorkedExamplesAndTheIntegerSetting()
        {
            const string option = "TC.O.CFFEX.IO2701-C-4000", future = "TC.F.CFFEX.IF2701", underlying = "TC.S.SSE.000300";
            Util.SetInstrumentInfo("Underlying", option, underlying);
            Util.SetInstrumentInfo("6", option, "50");
            Util.SetInstrumentInfo("6", future, "300");
            StrategySettingViewModel viewModel = Host.NewViewModel();
            StrategyItem twice = new StrategyItem(viewModel, "greeks-1", "twice", option, "1", 2, 0, "0");
            StrategyItem hedged = new StrategyItem(viewModel, "greeks-2", "hedged", option + "," + future, "1,1", 1, 0, "0");
            viewModel.strategyItems.Add(twice);
            viewModel.strategyItems.Add(hedged);
            viewModel.SubSymbols();
            viewModel.SetServiceEvents();

            Host.Quotes.PushQuote(new QuoteData { Symbol = underlying, TradingPrice = 18000 * Host.Scale });
            // Greeks are pushed for the option only. Gamma here is Scale / 1000 and Vega is Scale
            // / 5.
            Host.Quotes.PushGreeks(new GreeksData { Symbol = option, Delta = 50 * Host.Scale, Gamma = 10000000, Theta = -Host.Scale, Vega = Host.Scale / 5, TheoryString = "1" });
            // hedged is the last item in the list, so the wait ends once its Vega is filled.
            Host.WaitTotals(() => hedged.Vega != null);
            Assert.Equal("50.00", twice.Delta);
            Assert.Equal("1,620.00", twice.Gamma);
            Assert.Equal("-100.00", twice.Theta);
            Assert.Equal("20.00", twice.Vega);
            Assert.Equal("325.00", hedged.Delta);
            Assert.Equal("810.00", hedged.Gamma);

            // Turning MarginIsInteger on and republishing its topic makes the view model redo the
            // totals without decimals. The wait ends when hedged.Vega reads 10.
            Func.SetAppGlobalPermanentData("MarginIsInteger", "1");
            Host.Quotes.TopicPublish("App_MarginIsInteger", 0);
            Host.WaitTotals(() => hedged.Vega == "10");
            // Restored at once because the setting is global and the other tests expect decimals.
            Func.SetAppGlobalPermanentData("MarginIsInteger", "0");
            viewModel.UnSetServiceEvents();
            Assert.Equal("50", twice.Delta);
            Assert.Equal("1,620", twice.Gamma);
            Assert.Equal("325", hedged.Delta);
        }

        [Fact]
        public void QuoteTotalsAreSignedByRatioAndMultiplierWithAMissingPriceAsZero()
        {
            const string near = "TC.F.SHFE.cu2701", far = "TC.F.SHFE.cu2702";
            StrategySettingViewModel viewModel = Host.NewViewModel();
            // Ratios 1 and -2 with a multiplier of 3 make this a near-minus-twice-far spread,
            // three times over.
            StrategyItem item = new StrategyItem(viewModel, "quote", "spread", near + "," + far, "1,-2", 3, 0, "0");
            StrategyItem later = new StrategyItem(viewModel, "quote-later", "near", near, "1", 1, 0, "0");
            viewModel.strategyItems.Add(item);
            viewModel.strategyItems.Add(later);
            // A strategy added while the totals are computed must not stop the pass.
            item.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(StrategyItem.Bid))
                    viewModel.strategyItems.Add(new StrategyItem(viewModel, "quote-added", "far", far, "1", 1, 0, "0"));
            };
            viewModel.SubSymbols(item);
            viewModel.SetServiceEvents();

            Host.Quotes.PushQuote(new QuoteData { Symbol = near, Bid = 125 * Host.Scale / 10, Ask = 13 * Host.Scale, BidVolume = 5, AskVolume = 7 });
            // long.MinValue marks the far leg's bid as missing, and the test expects it to count
            // as zero.
            Host.Quotes.PushQuote(new QuoteData { Symbol = far, Bid = long.MinValue, Ask = 2 * Host.Scale, BidVolume = 1, AskVolume = 2 });
            Host.Quotes.PushGreeks(new GreeksData { Symbol = near, TheoryString = "12.75" });
            Host.Quotes.PushGreeks(new GreeksData { Symbol = far, TheoryString = "1.5" });
            // later comes after item in the list, so its AskVolume filling shows the pass went on
            // after item's Bid handler added a strategy.
            Host.WaitTotals(() => later.AskVolume != 0);
            viewModel.UnSetServiceEvents();

            // 37.5 = 3 × (12.5 − 2 × 0), with the far bid counted as zero. The ask 27 = 3 × (13 −
            // 2 × 2) and the theory 29.25 = 3 × (12.75 − 2 × 1.5) follow the same pattern.
            Assert.Equal(37.5m, decimal.Parse(item.Bid, CultureInfo.InvariantCulture));
            Assert.Equal(27m, decimal.Parse(item.Ask, CultureInfo.InvariantCulture));
            Assert.Equal(6, item.BidVolume);
            Assert.Equal(9, item.AskVolume);
            Assert.Equal(29.25m, decimal.Parse(item.Theory, CultureInfo.InvariantCulture));
            // later was never passed to SubSymbols, yet it shows near's bid of 12.5, because near
            // is subscribed through item.
            Assert.Equal(12.5m, decimal.Parse(later.Bid, CultureInfo.InvariantCulture));
        }
    }
}
