/*
 * Exercises the data store, view models and pages against a simulated phone. Each test starts from
 * the home or a newly prepared plan page, drives it through helper calls on Phone, then checks
 * what was saved, displayed or sent. Permission answers and shared preferences are process-wide,
 * so every test that changes one restores it in a finally block before asserting, keeping later
 * tests on the default setup.
 */
using System;
using System.Linq;
using MasterApp.Data;
using MasterApp.Model;
using MasterApp.ViewModels;
using MasterApp.Views;
using MasterAppLib.Model;
using MasterAppLib.Models;
using MasterAppLib.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace MasterApp.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Opens a new plan's detail page and clicks the named action, so the order for that action
        /// is prepared and waits for "Enviar SMS".
        /// </summary>
        static PlanoEquipaDetailPage Prepared(string command)
        {
            var page = Phone.NewPlan();
            Phone.Click(page, command);
            return page;
        }

        [Fact]
        public void TheNextProviderFollowsTheLastOneUsedAndAllAreTriedOnceEachWasUsed()
        {
            Phone.Home();
            var request = new ServerRequest { Command = "SI", Data = "C", Date = DateTime.Now };
            DataStore.AddServerRequest(request);
            // Records a send to the given provider at a time offset in seconds, then returns the
            // next provider followed by the all-tried flag as "True" or "False".
            string Sent(string numero, int segundos)
            {
                DataStore.AddSMSRequest(new SMSRequest { ServerRequestId = request.Id, NumeroProvedorSMS = numero, SentDate = DateTime.Now.AddSeconds(segundos) });
                return DataStore.GetNextSMSProvider(request.Id, "A;B;C") + DataStore.GetRequestSentThruAllProviders(request.Id, "A;B;C");
            }

            // With nothing sent yet, the first number in the list is chosen.
            Assert.Equal("A", DataStore.GetNextSMSProvider(request.Id, "A;B;C"));
            Assert.Equal("CFalse", Sent("B", -30));
            Assert.Equal("AFalse", Sent("C", -20));
            // B, C and A have now all been used, so the flag turns true; after A, the next one is
            // B.
            Assert.Equal("BTrue", Sent("A", -10));
            // The newest send went to D, which is not in the list, and the choice falls back to A,
            // the list's first.
            Assert.Equal("ATrue", Sent("D", 0));
        }

        [Fact]
        public void PlansPastTwoMonthsAreDeletedWithTheirStreetMarketings()
        {
            Phone.Home();
            PlanoEquipa Add(DateTime inicio, DateTime criado)
            {
                var plano = new PlanoEquipa { Credencial = Guid.NewGuid().ToString("N"), SNEDataUltInicio = inicio, CreationDate = criado };
                plano.StreetMarketings.Add(new PlanoEquipaSM { Credencial = "SM" });
                DataStore.AddPlanoEquipa(plano);
                return plano;
            }
            // DateTime(0) stands for a sector never started; antes lies one day past the two-month
            // cutoff and depois one day inside it.
            DateTime nunca = new DateTime(0), antes = DateTime.Now.AddMonths(-2).AddDays(-1), depois = DateTime.Now.AddMonths(-2).AddDays(1);
            // A set start date decides even for a plan created today; for a never-started plan,
            // the creation date decides. So the first and third plans go and the second and fourth
            // stay.
            var planos = new[] { Add(antes, DateTime.Now), Add(depois, antes), Add(nunca, antes), Add(nunca, depois) };

            DataStore.DeleteOldPlanosEquipa();

            Assert.Equal(new[] { false, true, false, true }, planos.Select(p => DataStore.GetPlanoEquipa(p.Id) != null));
            // Only the two kept plans still have their street marketing rows, one each.
            Assert.Equal(2, planos.Sum(p => DataStore.InitializeDatabase().Table<PlanoEquipaSM>().Count(sm => sm.PlanoEquipaId == p.Id)));
        }

        [Fact]
        public void AQRCodeThatIsNotAPlanOrIsTooNewOrACameraRefusedAddsNothing()
        {
            Phone.Home();
            int planos = DataStore.GetPlanosEquipa().Count();
            // The cases are plain text, a non-numeric version, JSON lacking a credential, and
            // version 17, which demands an app update. The last two swap a new prefix for the
            // first eight characters of a generated code.
            foreach (var (code, erro) in new[]
            {
                ("Olá", "Este QRCode não é válido."),
                ("M-PE:um:" + Phone.QRCode("X").Substring(8), "Este QRCode não é válido."),
                ("M-PE:16:{\"Nome\":\"Sem credencial\"}", "Este QRCode não é válido."),
                ("M-PE:17:" + Phone.QRCode("X").Substring(8), "Antes de ler este QRCode, tem de fazer a atualização da App.")
            })
            {
                // The captured output gives the alert title in brackets, then the message, then
                // its button in parentheses.
                Assert.Contains("[Não foi possível ler o QRCode] " + erro + " (OK)", Phone.Output(() => Phone.Scan(code)));
                Assert.IsType<PlanosEquipaPage>(Phone.Shown);
            }

            // Denying the camera and then activating the page's only toolbar item must show the
            // permission alert and leave the user on the plans list.
            CrossPermissions.Current.Answers[typeof(CameraPermission)] = PermissionStatus.Denied;
            try
            {
                string output = Phone.Output(() => ((IMenuItemController)Phone.Home().ToolbarItems.Single()).Activate());
                Assert.Contains("[Permissão para usar a Câmara]", output);
                Assert.IsType<PlanosEquipaPage>(Phone.Shown);
            }
            finally
            {
                CrossPermissions.Current.Answers.Clear();
            }
            // None of the rejected scans or the denied camera added a plan.
            Assert.Equal(planos, DataStore.GetPlanosEquipa().Count());

            string numeros = Phone.Pref("NumerosProvedorSMS");
            // A valid code that carries the serial number already stored leaves the saved provider
            // numbers unchanged.
            Phone.Scan(Phone.QRCode(Guid.NewGuid().ToString("N"), ",\"NumeroSerieNumerosSMS\":\"" + Phone.Pref("NumSerieNumerosProvedorSMS") + "\",\"NumerosSMS\":\"910000009\""));
            Assert.Equal(numeros, Phone.Pref("NumerosProvedorSMS"));
        }

        [Fact]
        public void AnOrderIsNotSentWithoutPermissionOrANumberAndTheSmsTestModeOnlyWritesIt()
        {
            var page = Prepared("INICIAR SECTOR");
            int outbox = Phone.Outbox.Count;
            CrossPermissions.Current.Answers[typeof(SmsPermission)] = PermissionStatus.Denied;
            try
            {
                Phone.Click(page, "Enviar SMS");
            }
            finally
            {
                CrossPermissions.Current.Answers.Clear();
            }
            // The status keeps its instruction line and appends the error after a newline.
            Assert.Equal("Clique em enviar SMS para enviar esta ordem.\nERRO: Dê à App permissão para enviar SMS.", page.viewModel.TextLabelStatus);

            string numeros = Phone.Pref("NumerosProvedorSMS");
            // With an empty provider list the send fails, and no SMS request is recorded for the
            // order.
            Preferences.Set("NumerosProvedorSMS", "", App.SHARED_NAME);
            try
            {
                Phone.Click(page, "Enviar SMS");
            }
            finally
            {
                Preferences.Set("NumerosProvedorSMS", numeros, App.SHARED_NAME);
            }
            Assert.EndsWith("ERRO: O envio do SMS falhou.", page.viewModel.TextLabelStatus);
            Assert.Equal(0, DataStore.GetSMSRequestSentCount(page.viewModel.RequestId));

            // In SMS test mode the message is only written to the output, including its JSON
            // command. The order is still reported as sent, yet nothing reaches the outbox.
            Preferences.Set("TesteSMS", "True", App.SHARED_NAME);
            try
            {
                string output = Phone.Output(() => Phone.Click(page, "Enviar SMS"));
                Assert.Contains("SMS ENVIADO", output);
                Assert.Contains("\"Command\":\"SI\"", output);
            }
            finally
            {
                Preferences.Set("TesteSMS", "False", App.SHARED_NAME);
            }
            Assert.Equal("Ordem enviada. Por favor aguarde.", page.viewModel.TextLabelStatus);
            Assert.Equal(outbox, Phone.Outbox.Count);
        }

        [Fact]
        public void ARefusedOrderShowsWhyANewerVersionAsksForAnUpdateAndOtherSmsAreIgnored()
        {
            var page = Prepared("INICIAR SECTOR");
            Phone.Click(page, "Enviar SMS");
            // The id of the last outgoing message is what a genuine reply must quote.
            int smsId = Phone.SmsId(Phone.Outbox.Last().Value);
            string credencial = page.viewModel.Credencial;

            // Text that is not JSON, malformed JSON and an unknown request id all produce no
            // output and leave the order pending.
            foreach (var sms in new[] { "Olá, tem uma chamada não atendida.", "{não é JSON}", "{\"SMSRequestId\":" + (smsId + 1000) + "}" })
                Assert.Equal("", Phone.Output(() => AndroidHost.Phone.ReceiveSms(sms)));
            Assert.NotNull(DataStore.GetUnfinishedServerRequest(page.viewModel.PlanoEquipaID));

            // This reply reports a newer app version and a 404 refusal, and it also names a
            // finished state.
            string output = Phone.Output(() => AndroidHost.Phone.ReceiveSms("{\"SMSRequestId\":" + smsId +
                ",\"CurrentAppVersion\":17,\"ResultCode\":404,\"Reason\":\"Sector desconhecido\",\"SNEEstado\":\"Terminado\"}"));

            Assert.Contains("[Atualização disponível]", output);
            Assert.Contains("[ERRO] A ordem INICIAR SECTOR " + credencial + " do plano " + credencial + " foi recusada: Sector desconhecido (OK)", output);
            // The state in a refused reply is not applied: the plan stays not started, the order
            // is closed and its button is offered again.
            Assert.Equal(EstadoServico.NaoIniciado, DataStore.GetPlanoEquipa(page.viewModel.PlanoEquipaID).SNEEstado);
            Assert.Null(DataStore.GetUnfinishedServerRequest(page.viewModel.PlanoEquipaID));
            Assert.Contains("INICIAR SECTOR", Phone.Buttons(page));
        }

        [Fact]
        public void ThePlansPageOffersTheSectorsActionsByItsStateItsDayAndThePendingOrder()
        {
            Phone.Home();
            string Offered(EstadoServico estado, DateTime? inicio, EstadoBooleano moradas, bool prepared = false)
            {
                var vm = new PlanoEquipaDetailViewModel(new PlanoEquipa { SNEEstado = estado, SNEDataUltInicio = inicio, SNEMoradasEstado = moradas });
                vm.RequestPrepared = prepared;
                return (vm.VisibleSNEIniciar ? "I" : "") + (vm.VisibleSNEParar ? "P" : "") + (vm.VisibleSNETerminado ? "T" : "") +
                    (vm.VisibleSNEMoradasTerminado ? "M" : "") + (vm.VisibleTextSNEIniciar ? "!" : "");
            }
            DateTime hoje = DateTime.Now, ontem = DateTime.Now.AddDays(-1);

            Assert.Equal("I", Offered(EstadoServico.NaoIniciado, new DateTime(0), EstadoBooleano.NaoFeito));
            Assert.Equal("PM", Offered(EstadoServico.Iniciado, hoje, EstadoBooleano.NaoFeito));
            Assert.Equal("PT", Offered(EstadoServico.Iniciado, hoje, EstadoBooleano.Feito));
            Assert.Equal("PT", Offered(EstadoServico.Iniciado, hoje, EstadoBooleano.Na));
            // A sector started yesterday but still running offers a fresh start with the notice,
            // not stop or finish.
            Assert.Equal("IM!", Offered(EstadoServico.Iniciado, ontem, EstadoBooleano.NaoFeito));
            // Without a start date, only start is offered.
            Assert.Equal("I", Offered(EstadoServico.Iniciado, null, EstadoBooleano.Na));
            Assert.Equal("IM", Offered(EstadoServico.Parado, ontem, EstadoBooleano.NaoFeito));
            Assert.Equal("", Offered(EstadoServico.Terminado, hoje, EstadoBooleano.Feito));
            // While an order is prepared, every sector action is hidden.
            Assert.Equal("", Offered(EstadoServico.Iniciado, hoje, EstadoBooleano.NaoFeito, prepared: true));
            // A start date of DateTime(0) is not displayed.
            Assert.False(new PlanoEquipaDetailViewModel(new PlanoEquipa { SNEDataUltInicio = new DateTime(0) }).VisibleSNEDataUltInicio);
        }

        [Fact]
        public void AnOrderIsNamedInTheWordsOfItsButton()
        {
            // Each two-letter command becomes its button's words followed by the credential.
            Assert.Equal(
                new[] { "INICIAR SECTOR C1", "PARAR SECTOR C1", "TERMINAR SECTOR C1", "MORADAS TERMINADAS C1",
                    "INICIAR STREET MARKETING SM1", "PARAR STREET MARKETING SM1", "TERMINAR STREET MARKETING SM1" },
                new[] { ("SI", "C1"), ("SP", "C1"), ("ST", "C1"), ("SM", "C1"), ("MI", "SM1"), ("MP", "SM1"), ("MT", "SM1") }
                    .Select(o => SMSRequest.GetMessageForCommand(o.Item1, o.Item2)));
            // For observations, the credential is the text up to the first space and the rest
            // follows a colon.
            Assert.Equal("ENVIAR OBSERVAÇÕES C1: porta fechada", SMSRequest.GetMessageForCommand("PO", "C1 porta fechada"));
        }

        [Fact]
        public void OnlyWhatTheGsmAlphabetCarriesIsKept()
        {
            // ã and ç are dropped, while €, braces, @, é and the newline are kept.
            Assert.Equal("Joo Conceio: 5€ {ok} @ é\n", ToGSM.FilterNonGSM("João Conceição: 5€ {ok} @ é\n"));
        }

        [Fact]
        public void AVersion2DatabaseIsUpgradedKeepingItsTestModePlans()
        {
            // Builds a database of schema version 2 holding one test-mode plan with a zero start
            // date and no creation date.
            string folder = Phone.OldDatabase("ModoTeste", db =>
            {
                db.Execute("INSERT INTO PlanoEquipa (ModoTeste, Nome, Credencial, SNEDataUltInicio) VALUES (1, 'T', 'CT', 0)");
                db.Execute("PRAGMA user_version = 2");
            });

            // Starting the app on that folder runs the upgrade.
            Phone.Run(folder);

            using (var db = Phone.Database(folder))
            {
                // The upgrade raises user_version to 3, keeps the test-mode flag and stamps the
                // creation date with the current time.
                Assert.Equal(3, db.ExecuteScalar<int>("pragma user_version"));
                var plano = db.Table<PlanoEquipa>().Single();
                Assert.True(plano.ModoTeste);
                Assert.True(plano.CreationDate > DateTime.Now.AddMinutes(-5));
            }
        }
    }
}
