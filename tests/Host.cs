using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategySetting.ViewModels;
using System.Globalization;
using System.Threading;
using Xunit;

// The host's services are static, so the tests share them and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StrategySetting.Tests
{
    /// <summary>
    /// The host's part: the module is started once, on the stand-ins, before any view model exists.
    /// </summary>
    static class Host
    {
        /// <summary>Prices and Greeks reach the widget scaled by this.</summary>
        public const long Scale = 10000000000;

        public static readonly QuoteService Quotes = new QuoteService();
        public static readonly OrderService Orders = new OrderService();

        static Host()
        {
            // The totals are formatted on timer threads in the culture the assertions assume.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            new StrategySettingModule(new ConsoleLogs(), Quotes, Orders, new SymbolInfoService());
        }

        public static StrategySettingViewModel NewViewModel() => new StrategySettingViewModel();

        /// <summary>
        /// Waits out the view model's two-second window: until done holds (at most ten seconds),
        /// or, with no condition, just past the window.
        /// </summary>
        public static void WaitTotals(System.Func<bool> done = null)
        {
            for (int i = 0; i < 100 && (done == null ? i < 26 : !done()); i++)
                Thread.Sleep(100);
        }
    }
}
