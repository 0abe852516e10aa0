// The host's part, on the stand-ins of stubs/: the module gets the host's services, then the host
// creates the widget with its event platform and shows it.
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategySetting;
using StrategySetting.Views;
using System;
using System.Windows;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        StrategySettingModule module = new StrategySettingModule(new ConsoleLogs(), new QuoteService(), new OrderService(), new SymbolInfoService());
        module.RegisterTypes(null);
        module.OnInitialized(null);

        new Application().Run(new Window
        {
            Title = "StrategySetting",
            Content = new StrategySettingView(new EventPlatformFactory(), null),
        });
    }
}
