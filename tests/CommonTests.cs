/*
 * Checks two shared helpers: ConvertFromHOT turns a hot-contract symbol into the contract
 * registered for it and returns other symbols unchanged, and account updates from the order
 * service fill Common.list_tradingAccount once a view model is listening.
 */
using Puzzle.Predefine.Domains.Services.Order;
using StrategySetting.ViewModels;
using TCoreAPI;
using Xunit;

namespace StrategySetting.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ConvertFromHOTGivesTheCurrentContractOfAHotSymbolOnly()
        {
            // Registers the rb hot symbol's current contract so the conversion below has a known
            // answer.
            Util.SetInstrumentInfo("HotContract", "TC.F.SHFE.rb.HOT", "TC.F.SHFE.rb.2705");

            Assert.Equal("TC.F.SHFE.rb.2705", Common.ConvertFromHOT("TC.F.SHFE.rb.HOT"));
            // The hc symbol has no hot suffix, so it comes back as given.
            Assert.Equal("TC.F.SHFE.hc.2705", Common.ConvertFromHOT("TC.F.SHFE.hc.2705"));
        }

        [Fact]
        public void AccountUpdateSkipsAggregatedAccountsAndKeepsTheFirstOfARepeat()
        {
            TradingAccount aggregated = new TradingAccount { BrokerId = "B1", AccountId = "ALL", AccountGroupType = AccountGroupType.Aggregated };
            TradingAccount first = new TradingAccount { BrokerId = "B1", AccountId = "A1" };
            TradingAccount other = new TradingAccount { BrokerId = "B2", AccountId = "A1" };
            TradingAccount repeat = new TradingAccount { BrokerId = "B1", AccountId = "A1" };
            StrategySettingViewModel viewModel = Host.NewViewModel();
            viewModel.SetServiceEvents();

            // Expected result: the aggregated account is dropped, the repeat of B1/A1 is not
            // added, and B2/A1 stays because its broker differs.
            Host.Orders.SetAccounts(new[] { aggregated, first, other, repeat });
            viewModel.UnSetServiceEvents();

            Assert.Equal(new[] { first, other }, Common.list_tradingAccount);
        }
    }
}
