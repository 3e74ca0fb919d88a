using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MasterApp.Data;
using MasterApp.Model;
using MasterApp.ViewModels;
using MasterApp.Views;
using MasterAppLib.Model;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Push;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ListView = Xamarin.Forms.ListView;

namespace MasterApp.Tests
{
    /// <summary>One test for each job of the app, as a user does it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Maps each child element of the preferences XML in the data folder to its text, keyed by
        /// the element's name attribute. A name that appears twice makes ToDictionary throw.
        /// </summary>
        static Dictionary<string, string> PrefsIn(string folder) =>
            XElement.Load(Path.Combine(folder, "MasterAppPreferences.xml")).Elements().ToDictionary(e => (string)e.Attribute("name"), e => e.Value);

        /// <summary>
        /// Builds an unsaved plan stamped with the current time as CreationDate. A plan built later
        /// is therefore newer, which the newest-first list test relies on.
        /// </summary>
        static PlanoEquipa Plan(string credencial, bool feito = false, bool modoTeste = false) => new PlanoEquipa
        {
            Nome = "Plano " + credencial, Credencial = credencial, PlanoEquipaFeito = feito, ModoTeste = modoTeste,
            CreationDate = DateTime.Now, SNEDataUltInicio = new DateTime(0), SNEEstado = EstadoServico.NaoIniciado
        };

        /// <summary>
        /// Finds the SfListView by its x:Name and returns the credentials of the items it currently
        /// displays, in display order.
        /// </summary>
        static string[] Listed(PlanosEquipaPage page, string list) =>
            ((SfListView)page.FindByName(list)).DataSource.DisplayItems.Cast<PlanoEquipaDetailViewModel>().Select(p => p.Credencial).ToArray();

        [Fact]
        public async Task StartCreatesTheDatabaseAndDefaultsOnceShowsThePlansAndStartsAppCenter()
        {
            Phone.Home();
            Assert.IsType<MenuPage>(Phone.MainPage.Master);
            Assert.True(AppCenter.Configured);
            Assert.Contains((await AppCenter.GetInstallIdAsync()).ToString(), Phone.Console);

            // NewFolder only builds a path. Run starts AndroidHost in its own process on that
            // folder, so this start is independent of the shared app, and Run fails the test
            // unless the process exits with code 0.
            string folder = Phone.NewFolder();
            Phone.Run(folder);
            var prefs = PrefsIn(folder);
            Assert.Equal(22, prefs["AppID"].Length);
            Assert.Equal("900000001;900000002", prefs["NumerosProvedorSMS"]);
            Assert.Equal(("0", "False", "False"), (prefs["NumSerieNumerosProvedorSMS"], prefs["TesteSMS"], prefs["ModoTeste"]));
            using (var db = Phone.Database(folder))
            {
                Assert.Equal(3, db.ExecuteScalar<int>("pragma user_version"));
                // Adds a plan whose last start was three months ago. After the second start the
                // test expects the PlanoEquipa table to be empty.
                db.Insert(new PlanoEquipa { Credencial = "OLD", SNEDataUltInicio = DateTime.Now.AddMonths(-3) });
            }
            // Replaces every ">False<" in the stored preferences, so both TesteSMS and ModoTeste
            // become True. The second run must keep that value and must not create a new AppID.
            File.WriteAllText(Path.Combine(folder, "MasterAppPreferences.xml"), File.ReadAllText(Path.Combine(folder, "MasterAppPreferences.xml")).Replace(">False<", ">True<"));

            Phone.Run(folder);
            Assert.Equal(prefs["AppID"], PrefsIn(folder)["AppID"]);
            Assert.Equal("True", PrefsIn(folder)["ModoTeste"]);
            using (var db = Phone.Database(folder))
                Assert.Equal(0, db.Table<PlanoEquipa>().Count());
        }

        [Fact]
        public void StartOnAVersion1DatabaseUpgradesItAndRelinksChildrenAndRequests()
        {
            // The PlanoEquipaID column marks a version 1 schema. Id is AUTOINCREMENT, so plan CA
            // gets Id 1 with PlanoEquipaID 70, and plan CB gets Id 2 with PlanoEquipaID 50. Its
            // children and its request still point at the old values 70 and 50.
            string folder = Phone.OldDatabase("PlanoEquipaID", db =>
            {
                db.Execute("INSERT INTO PlanoEquipa (PlanoEquipaID, Nome, Credencial, SNEDataUltInicio, SNEEstado) VALUES (70, 'A', 'CA', ?, 2), (50, 'B', 'CB', 0, 1)", DateTime.Now.Ticks);
                db.InsertAll(new[] { new PlanoEquipaSM { Credencial = "SMA", PlanoEquipaId = 70 }, new PlanoEquipaSM { Credencial = "SMB", PlanoEquipaId = 50 } });
                db.Insert(new ServerRequest { ObjectId = 70, Command = "SP", Data = "CA" });
            });

            Phone.Run(folder);

            using (var db = Phone.Database(folder))
            {
                Assert.Equal(3, db.ExecuteScalar<int>("pragma user_version"));
                var plans = db.Table<PlanoEquipa>().Where(p => !p.ModoTeste).OrderBy(p => p.Id).ToList();
                // Ordering by Id keeps insertion order, so plans[0] is CA. The upgrade must
                // repoint SMA from 70 to CA's new Id 1, and SMB from 50 to Id 2.
                Assert.Equal(new[] { "CA", "CB" }, plans.Select(p => p.Credencial));
                Assert.Equal(new[] { "SMA", "SMB" }, plans.Select(p => db.Table<PlanoEquipaSM>().Single(sm => sm.PlanoEquipaId == p.Id).Credencial));
                // The request's ObjectId was 70 and must now hold CA's new Id.
                Assert.Equal(plans[0].Id, db.Table<ServerRequest>().Single().ObjectId);
                // Version 1 had no CreationDate column, so the upgrade must fill it with the time
                // of the upgrade.
                Assert.All(plans, p => Assert.True(p.CreationDate > DateTime.Now.AddMinutes(-5)));
            }
        }

        [Fact]
        public void TheMenuOpensEachPage()
        {
            Phone.Home();
            var menu = (ListView)Phone.MainPage.Master.FindByName("ListViewMenu");
            var items = menu.ItemsSource.Cast<HomeMenuItem>().ToList();
            Assert.Equal(new[] { "Sectores", "Preferências", "Sobre" }, items.Select(i => i.Title));
            // Clearing the selection first means that each later assignment is a change. Item 0
            // comes last, so the plans page is reopened from the About page rather than selected
            // again.
            menu.SelectedItem = null;
            foreach (var (item, page) in new[] { (1, typeof(PreferencesPage)), (2, typeof(AboutPage)), (0, typeof(PlanosEquipaPage)) })
            {
                menu.SelectedItem = items[item];
                Assert.IsType(page, Phone.Shown);
                // The master menu must be closed after each choice.
                Assert.False(Phone.MainPage.IsPresented);
            }
        }

        [Fact]
        public void ThePlansListShowsThePlansOfTheModeInTheirTabsNewestFirst()
        {
            var home = Phone.Home();
            string id = Guid.NewGuid().ToString("N");
            DataStore.AddPlanoEquipa(Plan("A" + id));
            DataStore.AddPlanoEquipa(Plan("B" + id));
            DataStore.AddPlanoEquipa(Plan("F" + id, feito: true));
            DataStore.AddPlanoEquipa(Plan("T" + id, modoTeste: true));
            // A plan added to DataStore does not appear in the list until the list is refreshed.
            Assert.DoesNotContain("A" + id, Listed(home, "planosEmCurso"));

            var refresh = Phone.All<RefreshView>(home).First();
            refresh.SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);

            Assert.False(refresh.IsRefreshing);
            // Results are filtered by the suffix because the shared database also holds plans from
            // other tests. B was added after A, so it comes first. The done plan F and the
            // test-mode plan T must be absent from the in-progress list.
            Assert.Equal(new[] { "B" + id, "A" + id }, Listed(home, "planosEmCurso").Where(c => c.EndsWith(id)));
            Assert.Equal(new[] { "F" + id }, Listed(home, "planosFeitos").Where(c => c.EndsWith(id)));
        }

        [Fact]
        public void AQRCodeAddsAPlanWithItsStreetMarketingsOnce()
        {
            // The QR code below replaces the stored SMS provider numbers. The finally block puts
            // the old values back, because later tests expect the default provider 900000001.
            string numeros = Phone.Pref("NumerosProvedorSMS"), serie = Phone.Pref("NumSerieNumerosProvedorSMS");
            try
            {
                string credencial = Guid.NewGuid().ToString("N");
                Phone.Scan(Phone.QRCode(credencial, ",\"NumeroSerieNumerosSMS\":\"" + (int.Parse(serie) + 1) + "\",\"NumerosSMS\":\"910000001;910000002\""));

                var page = Assert.IsType<PlanoEquipaDetailPage>(Phone.Shown);
                Assert.Equal(("Plano " + credencial, credencial), (page.Title, page.viewModel.Credencial));
                Assert.Equal("SM" + credencial, DataStore.GetPlanoEquipaByCredencial(credencial, false).StreetMarketings.Single().Credencial);
                Assert.Equal("910000001;910000002", Phone.Pref("NumerosProvedorSMS"));

                // Scanning the same credential again must show the page already open and must not
                // add a second plan.
                Phone.Scan(Phone.QRCode(credencial));
                Assert.Same(page, Phone.Shown);
                Assert.Single(DataStore.GetPlanosEquipa(), p => p.Credencial == credencial);
            }
            finally
            {
                Preferences.Set("NumerosProvedorSMS", numeros, App.SHARED_NAME);
                Preferences.Set("NumSerieNumerosProvedorSMS", serie, App.SHARED_NAME);
            }
        }

        [Fact]
        public void APlanOpensFromTheListOnTheSamePageEachTime()
        {
            Phone.Home();
            string credencial = Guid.NewGuid().ToString("N");
            DataStore.AddPlanoEquipa(Plan(credencial));

            var page = Phone.Open(credencial);
            Assert.Equal(credencial, page.viewModel.Credencial);
            Phone.Home();
            // Open has already refreshed the list, so the plan's view model is in it. Selecting
            // that same view model must bring back the same page instance.
            var list = Phone.All<SfListView>(Phone.Home()).First();
            list.SelectedItem = page.viewModel;
            Assert.Same(page, Phone.Shown);
        }

        [Fact]
        public void AnOrderIsPreparedOnThePlansPageAndCancelled()
        {
            // NewPlan scans a QR code with an 8-character credential and returns the detail page
            // that opens.
            var page = Phone.NewPlan();
            string credencial = page.viewModel.Credencial;
            var idle = new[] { "INICIAR SECTOR", "INICIAR STREET MARKETING", "Enviar Observações" };
            Assert.Equal(idle, Phone.Buttons(page));

            // Click picks the only visible button with that text, and Single throws if there is
            // none or more than one.
            Phone.Click(page, "INICIAR STREET MARKETING");
            Assert.Equal("INICIAR STREET MARKETING SM" + credencial, page.viewModel.TextRequest);
            Assert.Equal(new[] { "CANCELAR", "Enviar SMS" }, Phone.Buttons(page));
            Phone.Click(page, "CANCELAR");
            // Cancelling removes the prepared request, so no unfinished request is left for the
            // plan.
            Assert.Null(DataStore.GetUnfinishedServerRequest(page.viewModel.PlanoEquipaID));
            Assert.Equal(idle, Phone.Buttons(page));

            // The activity writes alerts to the console as "[Title] Message (Cancel)", so sending
            // empty observations must show an Erro alert.
            Assert.Contains("[Erro] Antes de clicar em Enviar Observações", Phone.Output(() => Phone.Click(page, "Enviar Observações")));
            Assert.False(page.viewModel.RequestPrepared);
            var editor = (Editor)page.FindByName("EditorObservacoes");
            editor.Text = "Porta fechada, não atendem";
            Phone.Click(page, "Enviar Observações");
            Assert.Equal("", editor.Text);
            Assert.Equal("ENVIAR OBSERVAÇÕES " + credencial + ": Porta fechada, no atendem", page.viewModel.TextRequest);
            // Sending observations prepares a PO request, which stays unfinished until it is sent
            // or cancelled.
            Assert.Equal("PO", DataStore.GetUnfinishedServerRequest(page.viewModel.PlanoEquipaID).Command);

            Phone.Click(page, "CANCELAR");
            // Sets the state on the view model directly. The buttons must follow it: a started
            // sector offers MORADAS TERMINADAS, and once its addresses are done, TERMINAR SECTOR.
            page.viewModel.SNEDataUltInicio = DateTime.Now;
            page.viewModel.SNEEstado = EstadoServico.Iniciado;
            Assert.Contains("MORADAS TERMINADAS", Phone.Buttons(page));
            page.viewModel.SNEMoradasEstado = EstadoBooleano.Feito;
            Assert.Contains("TERMINAR SECTOR", Phone.Buttons(page));
        }

        [Fact]
        public void AnOrderIsSentThroughTheNextProviderAfterEachWait()
        {
            var page = Phone.NewPlan();
            string credencial = page.viewModel.Credencial;
            Phone.Click(page, "INICIAR SECTOR");
            Phone.Click(page, "Enviar SMS");

            // The Outbox records each SMS as a pair of number and text. The first SMS goes to the
            // first default provider.
            var sms = Phone.Outbox.Last();
            Assert.Equal("900000001", sms.Key);
            Assert.Contains("\"Command\":\"SI\",\"Data\":\"" + credencial + "\"", sms.Value);
            Assert.Equal("Ordem enviada. Por favor aguarde.", page.viewModel.TextLabelStatus);
            Assert.Empty(Phone.Buttons(page));

            // Ages the order by moving the SentDate of each of its SMS back instead of sleeping.
            // It then reopens the plan so that its status is worked out again.
            void Wait(int seconds)
            {
                foreach (var sent in DataStore.GetSMSRequests().Where(s => s.ServerRequestId == page.viewModel.RequestId))
                {
                    sent.SentDate = sent.SentDate.AddSeconds(-seconds);
                    DataStore.UpdateSMSRequest(sent);
                }
                page = Phone.Open(credencial);
            }
            Wait(121);
            Assert.StartsWith("Ainda não recebemos a resposta.", page.viewModel.TextLabelStatus);
            // The resend must go to the next provider and carry the next SMS request Id.
            Phone.Click(page, "Enviar novo SMS");
            Assert.Equal("900000002", Phone.Outbox.Last().Key);
            Assert.Equal(Phone.SmsId(sms.Value) + 1, Phone.SmsId(Phone.Outbox.Last().Value));

            Wait(121);
            Assert.Empty(Phone.Buttons(page));
            Wait(200);
            Assert.StartsWith("Estamos a ter dificuldades de comunicação", page.viewModel.TextLabelStatus);
            Assert.Equal(new[] { "Enviar novo SMS" }, Phone.Buttons(page));
        }

        [Fact]
        public void TheReplySmsEndsTheOrderAndUpdatesThePlanItsPageAndTheList()
        {
            var page = Phone.NewPlan();
            int planoId = page.viewModel.PlanoEquipaID;
            Phone.Click(page, "INICIAR STREET MARKETING");
            Phone.Click(page, "Enviar SMS");
            int smsId = Phone.SmsId(Phone.Outbox.Last().Value);

            // Simulates the server's reply SMS, which quotes the Id of the SMS it answers and
            // carries the plan's new state.
            AndroidHost.Phone.ReceiveSms("{\"SMSRequestId\":" + smsId + ",\"CurrentAppVersion\":16,\"ResultCode\":200,\"PlanoEquipaFeito\":true," +
                "\"SNEEstado\":\"Terminado\",\"SNEDataUltInicio\":\"" + DateTime.Now.ToString("s") + "\",\"SNEMoradasEstado\":\"Feito\"," +
                "\"StreetMarketings\":[{\"Credencial\":\"SM" + page.viewModel.Credencial + "\",\"SMEstado\":\"Terminado\"}]}");

            Assert.Null(DataStore.GetUnfinishedServerRequest(planoId));
            Assert.NotNull(DataStore.GetSMSRequest(smsId).RepliedDate);
            var plano = DataStore.GetPlanoEquipa(planoId);
            Assert.Equal((true, EstadoServico.Terminado, EstadoBooleano.Feito), (plano.PlanoEquipaFeito, plano.SNEEstado, plano.SNEMoradasEstado));
            Assert.Equal(EstadoServico.Terminado, plano.StreetMarketings.Single().SMEstado);
            Assert.Equal(new[] { "Enviar Observações" }, Phone.Buttons(page));
            // The plan is done, so the same view model the page uses must now be listed among the
            // done plans.
            Assert.Contains(page.viewModel, ((SfListView)Phone.Home().FindByName("planosFeitos")).DataSource.DisplayItems);
        }

        [Fact]
        public async Task ThePreferencesSwitchAndKeepTheModesAndTheTestModeListsItsOwnPlans()
        {
            Phone.Home();
            string credencial = Guid.NewGuid().ToString("N");
            DataStore.AddPlanoEquipa(Plan(credencial, modoTeste: true));
            await Phone.MainPage.NavigateFromMenu((int)MenuItemType.Preferencias);
            var switches = Phone.All<Switch>(Phone.Shown).ToArray();
            try
            {
                switches[0].IsToggled = true;
                switches[1].IsToggled = true;
                Assert.Equal(("True", "True"), (Phone.Pref("TesteSMS"), Phone.Pref("ModoTeste")));
                // Home returns to the plans list. In test mode, that list must show the test-mode
                // plan added above.
                var home = Phone.Home();
                Assert.Equal(new[] { credencial }, Listed(home, "planosEmCurso"));
                Assert.Empty(Listed(home, "planosFeitos"));
            }
            finally
            {
                // Opens Preferences again before switching both modes back off, so the following
                // tests run in normal mode.
                await Phone.MainPage.NavigateFromMenu((int)MenuItemType.Preferencias);
                switches[0].IsToggled = false;
                switches[1].IsToggled = false;
            }
            Assert.Equal(("False", "False"), (Phone.Pref("TesteSMS"), Phone.Pref("ModoTeste")));
            // Back in normal mode, the test-mode plan must be hidden again.
            Assert.DoesNotContain(credencial, Listed(Phone.Home(), "planosEmCurso"));
        }

        [Fact]
        public async Task AboutShowsTheAppsVersion()
        {
            Phone.Home();
            await Phone.MainPage.NavigateFromMenu((int)MenuItemType.Sobre);
            Assert.Contains("Versão 1.0.16", Phone.All<Label>(Phone.Shown).Select(l => l.Text));
        }

        [Fact]
        public void APushNotificationGoesToTheDebugOutput()
        {
            Phone.Home();
            // Delivers the notification as the push service would. Output keeps only what the app
            // wrote to the console while it was handled.
            string output = Phone.Output(() => Push.Deliver(new PushNotificationReceivedEventArgs
            {
                Title = "Aviso",
                Message = "Nova versão",
                CustomData = new Dictionary<string, string> { ["versao"] = "17" }
            }));
            Assert.Contains("Notification title: Aviso", output);
            Assert.Contains("Message: Nova versão", output);
            // Each custom data entry must be written as "key : value".
            Assert.Contains("versao : 17", output);
        }
    }
}
