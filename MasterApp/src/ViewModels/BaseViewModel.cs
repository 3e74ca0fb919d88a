/*
 * Base for the app's view models. Each property setter stores its value through SetProperty, which
 * compares the new value with the stored one. Only when they differ does it raise PropertyChanged,
 * named by the calling property, so bound views refresh without redundant events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MasterApp.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        bool isRefreshing = false;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        string title = string.Empty;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// Returns false, and raises nothing, when the value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // For a class without its own Equals, only the same instance counts as unchanged.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            // The field is written before the event, so handlers that read the property see the
            // new value.
            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
