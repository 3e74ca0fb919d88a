/*
 * Preferences page; its XAML bindings resolve against a PreferencesViewModel that is created with
 * the page and kept in a field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MasterApp.ViewModels;

namespace MasterApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreferencesPage : ContentPage
    {
        PreferencesViewModel viewModel;

        public PreferencesPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new PreferencesViewModel();
        }
    }
}
