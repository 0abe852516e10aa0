using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace StrategySetting
{
    /// <summary>
    /// The module the host loads. It keeps the host's services, handed in by the container, for the
    /// views and view models it creates afterwards.
    /// </summary>
    public class StrategySettingModule : IModule
    {
        public static ICommonLogs CommonLogs { get; private set; }

        public static IQuoteService QuoteService { get; private set; }

        public static IOrderService OrderService { get; private set; }

        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public StrategySettingModule(ICommonLogs commonLogs, IQuoteService quoteService, IOrderService orderService, ISymbolInfoService symbolInfoService)
        {
            CommonLogs = commonLogs;
            QuoteService = quoteService;
            OrderService = orderService;
            SymbolInfoService = symbolInfoService;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
