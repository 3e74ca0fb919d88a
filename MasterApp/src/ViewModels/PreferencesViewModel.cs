/*
 * Exposes the TesteSMS and ModoTeste preferences as bindable booleans, stored as bool strings in
 * the app's shared preferences. The setters skip values that have not changed.
 */
using Xamarin.Essentials;

namespace MasterApp.ViewModels
{
    internal class PreferencesViewModel : BaseViewModel
    {
        public bool TesteSMS
        {
            get => bool.Parse(Preferences.Get("TesteSMS", null, App.SHARED_NAME));
            set
            {
                if (TesteSMS == value)
                    return;
                Preferences.Set("TesteSMS", value.ToString(), App.SHARED_NAME);
                OnPropertyChanged("TesteSMS");
            }
        }
        public bool ModoTeste
        {
            get => bool.Parse(Preferences.Get("ModoTeste", null, App.SHARED_NAME));
            set
            {
                if (ModoTeste == value)
                    return;
                Preferences.Set("ModoTeste", value.ToString(), App.SHARED_NAME);
                // Changing test mode also clears the cached plan detail pages, because the plan
                // list is loaded per test mode.
                App.PlanoEquipaDetailPages.Clear();
                OnPropertyChanged("ModoTeste");
            }
        }

        public PreferencesViewModel()
        {
            Title = "Preferências";
        }
    }
}
