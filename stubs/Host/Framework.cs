// Stand-in for the host terminal's UI framework: its global settings, its resources, its message bus
// and its message box.
using I4Framework.Define;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace I4Framework.Define
{
    public enum MessageType
    {
        SendCommand,
    }
}

namespace I4Framework
{
    public static class Func
    {
        private static readonly ConcurrentDictionary<string, string> permanentData = new ConcurrentDictionary<string, string>();

        public static string GetAppGlobalPermanentData(string key, string defaultValue)
        {
            return permanentData.TryGetValue(key, out string value) ? value : defaultValue;
        }

        // The host side.
        public static void SetAppGlobalPermanentData(string key, string value)
        {
            permanentData[key] = value;
        }

        public static object GetResource(string key, object defaultValue)
        {
            return Application.Current?.TryFindResource(key) ?? defaultValue;
        }

        /// <summary>The host's message bus. Nothing registers with the stand-in, so a message reaches no one.</summary>
        public static void SendMessage(object sender, MessageType type, string target, DispatcherPriority priority, string message)
        {
        }

        public static void UnRegisterAllMessage(object receiver)
        {
        }
    }

    /// <summary>The terminal's message box: OK closes it with true, the other button with false.</summary>
    public class DialogWindow : Window
    {
        public TextBlock txtBlock1 = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };
        public Button btn_ok = new Button { Content = "OK", Margin = new Thickness(4), MinWidth = 60 };
        public Button btn_no = new Button { Content = "Cancel", Margin = new Thickness(4), MinWidth = 60 };

        public DialogWindow(bool topmost)
        {
            Topmost = topmost;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            btn_ok.Click += (s, e) => DialogResult = true;
            btn_no.Click += (s, e) => DialogResult = false;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btn_ok);
            buttons.Children.Add(btn_no);
            StackPanel panel = new StackPanel();
            panel.Children.Add(txtBlock1);
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
