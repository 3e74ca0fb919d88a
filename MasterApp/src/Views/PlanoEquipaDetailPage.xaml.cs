/*
 * Page for a team plan's detail that turns button presses into two-letter request codes for the
 * view model, some with a credential or observation text. When SendRequest returns true, a timer
 * waits RequestTimeToWait seconds and then sets RequestDelayed, but only if the same request is
 * still prepared. The constructor restarts that wait from the last SMS send date when the page
 * opens with a sent, not-yet-delayed request.
 */
using System;
using System.Threading.Tasks;
using MasterApp.ViewModels;
using MasterAppLib.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanoEquipaDetailPage : ContentPage
    {
        public PlanoEquipaDetailViewModel viewModel;

        private MainPage RootPage { get => Xamarin.Forms.Application.Current.MainPage as MainPage; }

        public PlanoEquipaDetailPage(PlanoEquipaDetailViewModel viewModel)
        {
            InitializeComponent();
            // The same instance is used for XAML bindings and by every handler below.
            BindingContext = this.viewModel = viewModel;

            // Remaining wait is last send + wait − now. For example, a send 10 s ago with a 30 s
            // wait leaves 20 s for the timer. If the wait has already passed, the request is
            // flagged delayed at once.
            if (viewModel.RequestSent && !viewModel.RequestDelayed)
            {
                var nextTime = viewModel.RequestSMSLastSentDate.Value.AddSeconds(viewModel.RequestTimeToWait);
                var segundosDiff = (nextTime - DateTime.Now).TotalSeconds;
                // The cast truncates, so 19.7 s becomes 19.
                if (segundosDiff > 0) Temporizador(viewModel.RequestId, (int)segundosDiff);
                else viewModel.RequestDelayed = true;
            }
        }

        async void ButtonEnviarRequest_Clicked(object sender, EventArgs e)
        {
            var enviado = await viewModel.SendRequest();
            // Timer starts only when SendRequest returns true, using the id current after sending.
            if (enviado) Temporizador(viewModel.RequestId, viewModel.RequestTimeToWait);
        }

        void ButtonCancelarRequest_Clicked(object sender, EventArgs e)
        {
            viewModel.CancelRequest();
        }

        void ButtonSNEIniciar_Clicked(object sender, EventArgs e)
        {
            viewModel.PrepareRequest("SI");
        }

        void ButtonSNEParar_Clicked(object sender, EventArgs e)
        {
            viewModel.PrepareRequest("SP");
        }

        void ButtonSNETerminado_Clicked(object sender, EventArgs e)
        {
            viewModel.PrepareRequest("ST");
        }
        void ButtonSNEMoradas_Clicked(object sender, EventArgs e)
        {
            viewModel.PrepareRequest("SM");
        }

        void ButtonSMIniciar_Clicked(object sender, EventArgs e)
        {
            // The button's CommandParameter carries the per-item view model whose credential goes
            // into the request.
            var planoEquipaSMDetailVM = (PlanoEquipaSMDetailViewModel)((Button)sender).CommandParameter;
            viewModel.PrepareRequest("MI", planoEquipaSMDetailVM.Credencial);
        }

        void ButtonSMParar_Clicked(object sender, EventArgs e)
        {
            var planoEquipaSMDetailVM = (PlanoEquipaSMDetailViewModel)((Button)sender).CommandParameter;
            viewModel.PrepareRequest("MP", planoEquipaSMDetailVM.Credencial);
        }

        void ButtonSMTerminado_Clicked(object sender, EventArgs e)
        {
            var planoEquipaSMDetailVM = (PlanoEquipaSMDetailViewModel)((Button)sender).CommandParameter;
            viewModel.PrepareRequest("MT", planoEquipaSMDetailVM.Credencial);
        }

        void ButtonObservacoes_Clicked(object sender, EventArgs e)
        {
            var observacoes = EditorObservacoes.Text;
            if (string.IsNullOrWhiteSpace(observacoes))
            {
                DisplayAlert("Erro", "Antes de clicar em Enviar Observações, tem de escrever o que pretende enviar!", "OK");
                return;
            }

            observacoes = ToGSM.FilterNonGSM(observacoes);
            viewModel.PrepareRequest("PO", null, observacoes);
            // The editor is cleared only after the text has been handed to PrepareRequest.
            EditorObservacoes.Text = "";
        }

        /// <summary>
        /// Fire-and-forget delay; the captured requestId stops a timer from an earlier request from
        /// flagging a newer one.
        /// </summary>
        private async void Temporizador(int requestId, int seconds)
        {
            await Task.Delay(seconds * 1000);

            if (viewModel.RequestId == requestId && viewModel.RequestPrepared) viewModel.RequestDelayed = true;
        }
    }
}
