using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MasterApp.Model;
using MasterApp.ViewModels;
using MasterAppLib.Models;
using SQLite;
using MasterApp.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Net.Mobile.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MasterApp.Tests
{
    /// <summary>
    /// The app, started once for the test run as AndroidHost starts it, in a data folder of its own,
    /// and what a user does on it.
    /// </summary>
    public static class Phone
    {
        public static readonly string DataFolder = NewFolder();
        static readonly StringWriter console = new StringWriter();
        static readonly Lazy<App> app = new Lazy<App>(() =>
        {
            System.Console.SetOut(TextWriter.Synchronized(console));
            AndroidHost.Phone.Start(DataFolder);
            // The start ends when AppCenter has written its install id, which it does on its own.
            string installId = Microsoft.AppCenter.AppCenter.GetInstallIdAsync().Result.ToString();
            SpinWait.SpinUntil(() => console.ToString().Contains(installId), TimeSpan.FromSeconds(10));
            return (App)Application.Current;
        });

        public static App App => app.Value;
        public static MainPage MainPage => (MainPage)App.MainPage;
        /// <summary>What the app wrote on the console since it started: debug output and alerts.</summary>
        public static string Console => console.ToString();
        public static IList<KeyValuePair<string, string>> Outbox => Plugin.Messaging.CrossMessaging.Current.SmsMessenger.Outbox;

        public static string Pref(string key)
        {
            _ = App;
            return Xamarin.Essentials.Preferences.Get(key, null, App.SHARED_NAME);
        }

        /// <summary>The Id of the SMS request that an SMS sent carries, which the reply quotes.</summary>
        public static int SmsId(string sms) => System.Text.Json.JsonDocument.Parse(sms).RootElement.GetProperty("Id").GetInt32();

        public static string NewFolder() => Path.Combine(Path.GetTempPath(), "MasterApp.Tests." + Guid.NewGuid());

        /// <summary>The page the user sees.</summary>
        public static Page Shown
        {
            get
            {
                var modals = App.NavigationProxy.ModalStack;
                return modals.Count > 0 ? modals.Last() : ((NavigationPage)MainPage.Detail).CurrentPage;
            }
        }

        /// <summary>
        /// Back to the plans list. The app's timers then run on their own, as on the phone, and
        /// the test does not wait for them.
        /// </summary>
        public static PlanosEquipaPage Home()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            _ = App;
            while (App.NavigationProxy.ModalStack.Count > 0)
                App.NavigationProxy.PopModalAsync().Wait();
            MainPage.NavigateFromMenu((int)MenuItemType.PlanosEquipa).Wait();
            ((NavigationPage)MainPage.Detail).PopToRootAsync().Wait();
            return (PlanosEquipaPage)Shown;
        }

        /// <summary>Reads a QR code from the plans list, as the camera would.</summary>
        public static void Scan(string text)
        {
            ((IMenuItemController)Home().ToolbarItems.Single()).Activate();
            ((ZXingScannerPage)Shown).Decoded(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }

        public static string QRCode(string credencial, string more = "") =>
            "M-PE:16:{\"Nome\":\"Plano " + credencial + "\",\"Credencial\":\"" + credencial +
            "\",\"SNEEstado\":\"NaoIniciado\",\"SNEMoradasEstado\":\"NaoFeito\",\"StreetMarketings\":[{\"Credencial\":\"SM" +
            credencial + "\",\"SMEstado\":\"NaoIniciado\"}]" + more + "}";

        /// <summary>A new plan, read from its QR code; its page is shown.</summary>
        public static PlanoEquipaDetailPage NewPlan(string more = "")
        {
            Scan(QRCode(Guid.NewGuid().ToString("N").Substring(0, 8), more));
            return (PlanoEquipaDetailPage)Shown;
        }

        /// <summary>Pulls the plans list to refresh it and opens the plan, as a tap on it.</summary>
        public static PlanoEquipaDetailPage Open(string credencial)
        {
            var home = Home();
            All<RefreshView>(home).First().SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
            var list = All<SfListView>(home).First(l => l.DataSource.DisplayItems.Cast<PlanoEquipaDetailViewModel>().Any(p => p.Credencial == credencial));
            list.SelectedItem = list.DataSource.DisplayItems.Cast<PlanoEquipaDetailViewModel>().Single(p => p.Credencial == credencial);
            return (PlanoEquipaDetailPage)Shown;
        }

        public static IEnumerable<T> All<T>(Element root) where T : Element =>
            root.LogicalChildren.SelectMany(All<T>).Prepend(root).OfType<T>();

        static bool Visible(Element element) =>
            element == null || element is Page || (element is VisualElement v && v.IsVisible && Visible(element.Parent));

        /// <summary>The texts of the buttons that the user sees on the page.</summary>
        public static string[] Buttons(Page page) => All<Button>(page).Where(Visible).Select(b => b.Text).ToArray();

        public static void Click(Page page, string text) => All<Button>(page).Where(Visible).Single(b => b.Text == text).SendClicked();

        /// <summary>What the action wrote on the console.</summary>
        public static string Output(Action action)
        {
            int start = Console.Length;
            action();
            return Console.Substring(start);
        }

        public static SQLiteConnection Database(string folder) => new SQLiteConnection(Path.Combine(folder, "MasterApp.db3"));

        /// <summary>
        /// A data folder with the database of an older version: PlanoEquipa has the given column
        /// (PlanoEquipaID in version 1, ModoTeste in version 2) and no CreationDate.
        /// </summary>
        public static string OldDatabase(string column, Action<SQLiteConnection> fill)
        {
            string folder = NewFolder();
            Directory.CreateDirectory(folder);
            using (var db = Database(folder))
            {
                db.Execute("CREATE TABLE PlanoEquipa (Id INTEGER PRIMARY KEY AUTOINCREMENT, " + column + " INTEGER, Nome VARCHAR, Credencial VARCHAR, " +
                    "PlanoEquipaFeito INTEGER, SNEDataUltInicio BIGINT, SNEEstado INTEGER, SNEMoradasEstado INTEGER)");
                db.CreateTable<PlanoEquipaSM>();
                db.CreateTable<ServerRequest>();
                db.CreateTable<SMSRequest>();
                fill(db);
            }
            return folder;
        }

        /// <summary>Runs AndroidHost, the phone, in its own process on the data folder.</summary>
        public static string Run(string dataFolder, string input = "")
        {
            var host = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), dataFolder })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            host.StandardInput.Write(input);
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            Assert.Equal(0, host.ExitCode);
            return output;
        }
    }
}
