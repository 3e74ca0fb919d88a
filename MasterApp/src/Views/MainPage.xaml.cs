/*
 * Hosts a popover menu with a detail area, and applies SMS replies. Menu pages are built on first
 * use and cached by menu id. Messages published as "SMSReceived" go to SMSRecebido. It matches the
 * reply to its stored SMS request and server request, copies status onto the team plan, and closes
 * the request. It then refreshes any open plan detail page and the plans page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MasterAppLib.Model;
using MasterApp.Model;

namespace MasterApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Pages keyed by MenuItemType cast to int; each is created once and reused on later
        /// navigation.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            InitializeComponent();

            MasterBehavior = MasterBehavior.Popover;
            // Registers the Detail page set in XAML, so the first choice of PlanosEquipa reuses it
            // instead of building another.
            MenuPages.Add((int)MenuItemType.PlanosEquipa, (NavigationPage)Detail);

            MessagingCenter.Subscribe<object, string>(this, "SMSReceived", (sender,arg) => {
                SMSRecebido(sender,arg);
            });
        }

        public async Task NavigateFromMenu(int id)
        {
            if (!MenuPages.ContainsKey(id))
            {
                // Only these three ids get a page; any other id is never added, so the
                // MenuPages[id] lookup below throws KeyNotFoundException.
                switch (id)
                {
                    case (int)MenuItemType.PlanosEquipa:
                        MenuPages.Add(id, new NavigationPage(new PlanosEquipaPage()));
                        break;
                    case (int)MenuItemType.Preferencias:
                        MenuPages.Add(id, new NavigationPage(new PreferencesPage()));
                        break;
                    case (int)MenuItemType.Sobre:
                        MenuPages.Add(id, new NavigationPage(new AboutPage()));
                        break;
                }
            }

            var newPage = MenuPages[id];

            // When the chosen page is already shown, nothing changes and IsPresented is left as it
            // is.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);

                IsPresented = false;
            }
        }

        private void SMSRecebido(object sender, string texto)
        {
            SMSReply reply = SMSReply.Deserialize(texto);
            if (reply == null) return;

            // A newer build number in the reply only raises an alert, and the rest of the reply is
            // still applied. int.Parse throws if the build string is not numeric.
            if (reply.CurrentAppVersion > int.Parse(AppInfo.BuildString)) 
            {
                DisplayAlert("Atualização disponível", "Atualize a APP para evitar que deixe de funcionar. Para qualquer questão, contacte o Responsável de Plataforma.", "OK");
            }

            var sms = Data.DataStore.GetSMSRequest(reply.SMSRequestId);
            if (sms == null)
            {
                return;
            }
            // The reply time is saved even if the server request below turns out to be missing or
            // already finished.
            sms.RepliedDate = DateTime.Now;
            Data.DataStore.UpdateSMSRequest(sms);

            var request = Data.DataStore.GetServerRequest(sms.ServerRequestId);
            if (request == null)
            {
                return;
            }
            // A finished request has already been applied, so a repeated reply stops here without
            // changing the plan.
            if (request.Finished)
            {
                return;
            }
            var plano = Data.DataStore.GetPlanoEquipa(request.ObjectId);
            if (plano != null)
            {
                // Any class other than 400 copies the reply's status onto the plan; 400 shows the
                // reply's message and leaves the plan as it was.
                if(reply.GetClass() != 400)
                {
                    plano.PlanoEquipaFeito = reply.PlanoEquipaFeito;
                    plano.SNEEstado = reply.SNEEstado;
                    plano.SNEDataUltInicio = reply.SNEDataUltInicio;
                    plano.SNEMoradasEstado = reply.SNEMoradasEstado;

                    foreach (var sm in reply.StreetMarketings)
                    {
                        // Entries are matched by Credencial; reply entries with no match are
                        // skipped, and plan entries missing from the reply keep their state.
                        var planoSM = plano.StreetMarketings.FirstOrDefault(s => s.Credencial == sm.Credencial);
                        if (planoSM == null) continue;
                        planoSM.SMEstado = sm.SMEstado;
                    }

                    Data.DataStore.UpdatePlanoEquipa(plano);
                }
                else
                {
                    DisplayAlert("ERRO", reply.GetMessage(sms,plano.Credencial), "OK");
                }
            }
            // The request is closed even when no plan was found or the reply was class 400, so any
            // later reply for it stops at the Finished check.
            request.Finished = true;
            Data.DataStore.UpdateServerRequest(request);


            // Atualizar infos do plano na página de detalhes
            if(plano != null && App.PlanoEquipaDetailPages.ContainsKey(plano.Id))
            {
                var planoDetalhes = App.PlanoEquipaDetailPages[plano.Id];
                planoDetalhes.viewModel.PlanoEquipa = plano;
            }

            // Atualizar página de planos
            var rootPage = MenuPages[(int)MenuItemType.PlanosEquipa];
            // The cast expects the root of the PlanosEquipa entry to be a PlanosEquipaPage, and
            // throws otherwise.
            var plansPage = (PlanosEquipaPage)rootPage.RootPage;
            plansPage.RefrescarFiltros();
        }
    }
}
