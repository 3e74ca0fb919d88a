/*
 * Code-behind for the about page; it builds its XAML, then binds it to a new AboutViewModel, which
 * it also keeps in a field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MasterApp.ViewModels;

namespace MasterApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        AboutViewModel viewModel;

        public AboutPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new AboutViewModel();
        }
    }
}
