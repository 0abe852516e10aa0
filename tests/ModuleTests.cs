/*
 * Checks that SetServiceEvents hooks a view model onto the host's shared quote service and
 * UnSetServiceEvents takes it off again. The margin topic's subscriber count rises by one and
 * falls back, and quotes reach the strategy only while it is hooked.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using StrategySetting.ViewModels;
using Xunit;

namespace StrategySetting.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void ServiceEventsGoOnTheHostQuoteServiceAndComeOffAgain()
        {
            const string symbol = "TC.F.SHFE.rb.2701";
            StrategySettingViewModel viewModel = Host.NewViewModel();
            StrategyItem item = new StrategyItem(viewModel, "module", "rb", symbol, "1", 1, 0, "0");
            viewModel.strategyItems.Add(item);
            viewModel.SubSymbols(item);
            // The shared service keeps other tests' subscribers, so counts are compared against
            // this baseline.
            int topics = Host.Quotes.TopicCount("App_MarginIsInteger");

            viewModel.SetServiceEvents();
            Assert.Equal(topics + 1, Host.Quotes.TopicCount("App_MarginIsInteger"));
            Host.Quotes.PushQuote(new QuoteData { Symbol = symbol, Bid = 10 * Host.Scale, Ask = 11 * Host.Scale });
            Host.WaitTotals(() => item.Bid != null);
            Assert.Equal("10", item.Bid);

            viewModel.UnSetServiceEvents();
            Assert.Equal(topics, Host.Quotes.TopicCount("App_MarginIsInteger"));
            Host.Quotes.PushQuote(new QuoteData { Symbol = symbol, Bid = 20 * Host.Scale, Ask = 21 * Host.Scale });
            // With no condition this sleeps just past the two-second window, so a Bid of 20 would
            // mean a leftover subscription.
            Host.WaitTotals();
            Assert.Equal("10", item.Bid);
        }
    }
}
