using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MasterApp.Views;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MasterApp.Tests
{
    /// <summary>
    /// The app, started once for the test run as AndroidHost starts it, in a data folder of its own,
    /// and what a user does on it.
    /// </summary>
    public static class Phone
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "MasterApp.Tests." + Guid.NewGuid());
        static readonly StringWriter console = new StringWriter();
        static readonly Lazy<App> app = new Lazy<App>(() =>
        {
            System.Console.SetOut(TextWriter.Synchronized(console));
            AndroidHost.Phone.Start(DataFolder);
            return (App)Application.Current;
        });

        public static App App => app.Value;
        public static MainPage MainPage => (MainPage)App.MainPage;
        /// <summary>What the app wrote on the console since it started: debug output and alerts.</summary>
        public static string Console => console.ToString();

        /// <summary>The page the user sees, back at the plans list when Home was called.</summary>
        public static Page Shown
        {
            get
            {
                var modals = App.NavigationProxy.ModalStack;
                return modals.Count > 0 ? modals.Last() : ((NavigationPage)MainPage.Detail).CurrentPage;
            }
        }

        public static PlanosEquipaPage Home()
        {
            _ = App;
            while (App.NavigationProxy.ModalStack.Count > 0)
                App.NavigationProxy.PopModalAsync().Wait();
            MainPage.NavigateFromMenu(0).Wait();
            ((NavigationPage)MainPage.Detail).PopToRootAsync().Wait();
            return (PlanosEquipaPage)Shown;
        }

        public static IEnumerable<T> All<T>(Element root) where T : Element =>
            root.LogicalChildren.SelectMany(All<T>).Prepend(root).OfType<T>();

        public static T Named<T>(Element root, string name) where T : Element =>
            All<T>(root).Single(e => e.FindByName(name) is T);

        static bool Visible(Element element) =>
            element == null || element is Page || (element is VisualElement v && v.IsVisible && Visible(element.Parent));

        /// <summary>The buttons of the page that the user can see, by their text.</summary>
        public static IEnumerable<Button> Buttons(Page page) => All<Button>(page).Where(Visible);

        public static void Click(Page page, string text) => Buttons(page).Single(b => b.Text == text).SendClicked();
    }
}
