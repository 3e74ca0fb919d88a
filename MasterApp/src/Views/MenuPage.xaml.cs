/*
 * Side menu that lists the items from MenuItems; picking one asks the app's MainPage to navigate
 * by that item's Id.
 */
using MasterApp.Model;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        List<HomeMenuItem> menuItems;

        public MenuPage()
        {
            InitializeComponent();

            menuItems = MenuItems.GetMenuItems();
            ListViewMenu.ItemsSource = menuItems;
            // This is set before the handler is attached, so the first item shows as chosen
            // without navigating; an empty list would throw here.
            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;

                await RootPage.NavigateFromMenu((int)((HomeMenuItem)e.SelectedItem).Id);
            };
        }
    }
}
