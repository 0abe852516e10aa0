// Stand-in for Prism (Prism.Core, Prism.Wpf), which NuGet does not serve here: only the members that
// StrategySetting calls.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field and raises PropertyChanged for the calling property; false when the value
        /// was already the same.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }

    public interface IContainerProvider
    {
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }
}
