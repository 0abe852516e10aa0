// Stand-in for the host terminal's widget contracts and its event platform: each published message
// is handed to the subscribers of its channel.
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Prisms.Regions;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Prisms.Regions
{
    public interface IMdiWindow
    {
    }
}

namespace Puzzle.Predefine.Enum
{
    public static class EventPlatformChannelEnum
    {
        public const string EventPlatFormChannel_General = "General";
        public const string EventPlatFormChannel_ABC = "ABC";
    }
}

namespace Puzzle.Predefine.Enum.Menu
{
    public enum MenuGroupItems
    {
        側單設定_新增,
        側單設定_傳送,
    }
}

namespace Puzzle.Predefine.Domains
{
    public class EventPlatformArgs
    {
        public EventPlatformArgs(object sender, Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
        public string EventPlatformChannel { get; private set; }
        public object Args { get; set; }
        public string Param { get; set; }

        public void SetChannel(string channel)
        {
            EventPlatformChannel = channel;
        }
    }

    /// <summary>Asks the host to open a widget in a new tab.</summary>
    public class OpenAddNewTabWidgetEventPlatformArgs : EventPlatformArgs
    {
        public OpenAddNewTabWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid) { }

        public bool IsTopmost { get; set; }
        public IMdiWindow From { get; set; }
    }

    /// <summary>Asks the host to open a widget.</summary>
    public class OpenWidgetEventPlatformArgs : EventPlatformArgs
    {
        public OpenWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid) { }

        public bool AddNewWindow { get; set; }
    }

    /// <summary>What a widget opened in a new tab sends back to the channel that opened it.</summary>
    public class AddNewTabEventPlatformArgs : EventPlatformArgs
    {
        public AddNewTabEventPlatformArgs(object sender, Guid guid) : base(sender, guid) { }
    }
}

namespace Puzzle.Predefine.Interfaces
{
    public interface IGobalSetting
    {
    }

    public interface IWidget
    {
        IMdiWindow MdiWindow { get; }

        void SetMdiWindow(IMdiWindow mdiWindow);
    }

    public interface IMasterWidget
    {
        string GetSettingString();

        void SetSettingString(string setting);
    }

    public interface IAddNewTabWidget
    {
        void SetNewTabParameter(IMdiWindow mdiWindow, object parameter);
    }

    public interface IChannelObject
    {
        Guid GetChannelId();

        void SetChannelId(Guid channel);
    }

    public interface IEventPlatform
    {
        void Subscribe(Action<object> handler);

        void Unsubscribe(Action<object> handler);

        void Publish(object message);
    }

    public interface IEventPlatformFactory
    {
        IEventPlatform FetchEventPlatform(string channel);
    }

    public class EventPlatformFactory : IEventPlatformFactory
    {
        private readonly Dictionary<string, EventPlatform> platforms = new Dictionary<string, EventPlatform>();

        public IEventPlatform FetchEventPlatform(string channel)
        {
            lock (platforms)
            {
                if (!platforms.TryGetValue(channel, out EventPlatform platform))
                    platforms[channel] = platform = new EventPlatform();
                return platform;
            }
        }
    }

    public class EventPlatform : IEventPlatform
    {
        private Action<object> handlers;

        public void Subscribe(Action<object> handler) => handlers += handler;

        public void Unsubscribe(Action<object> handler) => handlers -= handler;

        public void Publish(object message) => handlers?.Invoke(message);
    }
}

namespace Predefine.Utilities
{
    public static class ChannelExtensions
    {
        /// <summary>The host gives a widget with no channel of its own a new one.</summary>
        public static Guid TryGetChannel(this IChannelObject channelObject)
        {
            Guid channel = channelObject.GetChannelId();
            return channel == Guid.Empty ? Guid.NewGuid() : channel;
        }
    }
}
