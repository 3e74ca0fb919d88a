/*
 * Backs the detail screen of one team plan. It copies the plan's sector, address and
 * street-marketing states into bindable properties and derives from them which action buttons and
 * texts the view shows. It also tracks the plan's unfinished server request: PrepareRequest stores
 * one, SendRequest sends it by SMS through the next provider DataStore offers, and CancelRequest
 * deletes it. Each of these ends by reloading request state from DataStore. While a request is
 * prepared, the sector and child street-marketing action buttons stay hidden. Derived properties
 * are computed on read, so setters raise a change notification for each dependent name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using MasterApp.Views;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Messaging;
using MasterAppLib.Model;
using MasterAppLib.Models;
using MasterApp.Services;
using Xamarin.Essentials;
using MasterApp.Model;
using MasterApp.Data;
using System.Collections.Specialized;

namespace MasterApp.ViewModels
{
    public class PlanoEquipaDetailViewModel : BaseViewModel
    {
        private PlanoEquipa planoEquipa;
        private string nome;
        private string credencial;
        private bool planoEquipaFeito;
        private DateTime? sneDataUltInicio;
        private EstadoServico sneEstado;
        private EstadoBooleano sneMoradasEstado;

        /// <summary>
        /// These fields mirror the plan's unfinished ServerRequest and are rewritten together by
        /// ResetViewModelRequestProperties.
        /// </summary>
        private bool requestPrepared;
        private DateTime? requestSMSLastSentDate;
        private bool requestSMSSentThruAllProviders;
        private bool requestDelayed;
        private string textRequest;

        /// <summary>
        /// Holds the last send error. It is set through the TextLabelStatus setter and appended to
        /// the status text.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Assigning a plan refreshes every bound field from it. Assigning null resets those fields
        /// to empty, false or Na and empties the street-marketing list, but leaves the request
        /// properties unchanged.
        /// </summary>
        public PlanoEquipa PlanoEquipa
        {
            get => planoEquipa;
            set
            {
                planoEquipa = value;
                PlanoEquipaID = value?.Id ?? 0;
                Title = value?.Nome ?? "";
                Nome = value?.Nome ?? "";
                Credencial = value?.Credencial ?? "";
                PlanoEquipaFeito = value?.PlanoEquipaFeito ?? false;
                SNEDataUltInicio = value?.SNEDataUltInicio ?? null;
                SNEEstado = value?.SNEEstado ?? EstadoServico.Na;
                SNEMoradasEstado = value?.SNEMoradasEstado ?? EstadoBooleano.Na;
                // The child list is rebuilt rather than updated. Each child gets a back-reference
                // to this view model because its button visibility reads RequestPrepared from
                // here.
                StreetMarketings.Clear();
                if(value != null && value.StreetMarketings != null)
                {
                    foreach (var sm in value?.StreetMarketings)
                    {
                        StreetMarketings.Add(new PlanoEquipaSMDetailViewModel()
                        {
                            PlanoEquipaDetailViewModel = this,
                            Credencial = sm.Credencial,
                            PlanoEquipaId = sm.PlanoEquipaId,
                            SMEstado = sm.SMEstado
                        });
                    }
                }

                // Request state is loaded only after PlanoEquipaID is set, because the lookup uses
                // that id.
                if(value != null)
                {
                    ResetViewModelRequestProperties();
                }
            }
        }
        public int PlanoEquipaID { get; set; }
        public string Nome
        {
            get => nome;
            set
            {
                if(SetProperty(ref nome, value))
                {
                    Title = Nome;
                }
            }
        }
        public string Credencial
        {
            get => credencial;
            set
            {
                SetProperty(ref credencial, value);
            }
        }
        public bool PlanoEquipaFeito
        {
            get => planoEquipaFeito;
            set
            {
                if(SetProperty(ref planoEquipaFeito, value))
                {
                    OnPropertyChanged("IconEstado");
                }
            }
        }
        /// <summary>
        /// The start, stop and finish visibilities all compare this date with today, so each one is
        /// re-announced when the date changes.
        /// </summary>
        public DateTime? SNEDataUltInicio
        {
            get => sneDataUltInicio;
            set
            {
                if (SetProperty(ref sneDataUltInicio, value))
                {
                    OnPropertyChanged("DescrSNEEstado");
                    OnPropertyChanged("VisibleSNEIniciar");
                    OnPropertyChanged("TextSNEIniciar");
                    OnPropertyChanged("VisibleTextSNEIniciar");
                    OnPropertyChanged("VisibleSNEParar");
                    OnPropertyChanged("VisibleSNETerminado");
                    OnPropertyChanged("VisibleSNEDataUltInicio");
                }
            }
        }
        public EstadoServico SNEEstado
        {
            get => sneEstado;
            set
            {
                if (SetProperty(ref sneEstado, value))
                {
                    OnPropertyChanged("VisibleSNE");
                    OnPropertyChanged("DescrSNEEstado");
                    OnPropertyChanged("VisibleSNEIniciar");
                    OnPropertyChanged("TextSNEIniciar");
                    OnPropertyChanged("VisibleTextSNEIniciar");
                    OnPropertyChanged("VisibleSNEParar");
                    OnPropertyChanged("VisibleSNETerminado");
                    OnPropertyChanged("VisibleSNEMoradasTerminado");
                    OnPropertyChanged("IconEstado");
                }
            }
        }
        public EstadoBooleano SNEMoradasEstado
        {
            get => sneMoradasEstado;
            set
            {
                if (SetProperty(ref sneMoradasEstado, value))
                {
                    OnPropertyChanged("VisibleSNEMoradas");
                    OnPropertyChanged("DescrSNEMoradasEstado");
                    OnPropertyChanged("VisibleSNETerminado");
                    OnPropertyChanged("VisibleSNEMoradasTerminado");
                    OnPropertyChanged("IconEstado");
                }
                
            }
        }
        ObservableCollection<PlanoEquipaSMDetailViewModel> streetMarketings = new ObservableCollection<PlanoEquipaSMDetailViewModel>();
        public ObservableCollection<PlanoEquipaSMDetailViewModel> StreetMarketings 
        { 
            get => streetMarketings;
            set => SetProperty(ref streetMarketings, value);
        }
        /// <summary>
        /// Green when the plan is done. Otherwise yellow when any work has begun: the sector state
        /// is neither Na nor NaoIniciado, the addresses are Feito, or any street marketing is past
        /// NaoIniciado. Otherwise WhiteSmoke. It reads the stored PlanoEquipa model rather than the
        /// view-model copies, and takes its colours from the application resources AlertGreen and
        /// AlertYellow.
        /// </summary>
        public Color IconEstado { get => PlanoEquipa.PlanoEquipaFeito ? (Color)Application.Current.Resources["AlertGreen"] : (PlanoEquipa.SNEEstado != EstadoServico.Na && PlanoEquipa.SNEEstado != EstadoServico.NaoIniciado || PlanoEquipa.SNEMoradasEstado == EstadoBooleano.Feito || PlanoEquipa.StreetMarketings.Any(sm=>sm.SMEstado != EstadoServico.Na && sm.SMEstado != EstadoServico.NaoIniciado)) ?  (Color)Application.Current.Resources["AlertYellow"] : Color.WhiteSmoke; }
        public string DescrSNEEstado 
        { 
            get
            {

                string str = "SECTOR: ";
                // Na matches no case, so the text is only the SECTOR prefix.
                switch (SNEEstado)
                {
                    case EstadoServico.NaoIniciado:
                        str += "NÃO INICIADO"; break;
                    case EstadoServico.Iniciado:
                        str += "INICIADO"; break;
                    case EstadoServico.Parado:
                        str += "PARADO"; break;
                    case EstadoServico.Terminado:
                        str += "TERMINADO"; break;
                }
                return str;
            }
        }
        public string DescrSNEMoradasEstado 
        { 
            get
            {
                string str = "MORADAS: ";
                if (SNEMoradasEstado == EstadoBooleano.Feito)
                    return str + "FEITAS";
                else
                    return str + "NÃO FEITAS";
            }
        }
        public bool VisibleSNE => SNEEstado != EstadoServico.Na;
        public bool VisibleSNEMoradas => SNEMoradasEstado != EstadoBooleano.Na;
        public bool VisibleSM => StreetMarketings != null && StreetMarketings.Count > 0;
        /// <summary>
        /// Start is offered when the sector is not started, is stopped, or is still marked started
        /// with no start date or a date before today. For example, a sector started yesterday and
        /// never stopped shows Start again, along with the warning from TextSNEIniciar. Every
        /// action visibility here is false while a request is prepared.
        /// </summary>
        public bool VisibleSNEIniciar => (SNEEstado == EstadoServico.NaoIniciado || SNEEstado == EstadoServico.Parado || (SNEEstado == EstadoServico.Iniciado && (!SNEDataUltInicio.HasValue || SNEDataUltInicio.Value.Date<DateTime.Today))) && !RequestPrepared;
        /// <summary>
        /// This text is non-empty only when the sector is marked started and its start date is
        /// before today.
        /// </summary>
        public string TextSNEIniciar => SNEEstado == EstadoServico.Iniciado && SNEDataUltInicio.HasValue && SNEDataUltInicio.Value.Date < DateTime.Today ? "Em " + SNEDataUltInicio.Value.Date.ToShortDateString() + " esqueceu-se de PARAR o Sector! Ele ainda não foi INICIADO hoje." : "";
        public bool VisibleTextSNEIniciar => !string.IsNullOrEmpty(TextSNEIniciar);
        /// <summary>
        /// Stop and finish are offered only for a sector started today. Finishing also needs the
        /// addresses to be Na or Feito. While the addresses are NaoFeito, the address-finish action
        /// is shown instead, and that action also allows a stopped sector.
        /// </summary>
        public bool VisibleSNEParar => SNEEstado == EstadoServico.Iniciado && SNEDataUltInicio.HasValue && SNEDataUltInicio.Value.Date==DateTime.Today && !RequestPrepared;
        public bool VisibleSNETerminado => SNEEstado == EstadoServico.Iniciado && SNEDataUltInicio.HasValue && SNEDataUltInicio.Value.Date == DateTime.Today && (SNEMoradasEstado == EstadoBooleano.Na || SNEMoradasEstado == EstadoBooleano.Feito) && !RequestPrepared;
        public bool VisibleSNEMoradasTerminado => SNEMoradasEstado == EstadoBooleano.NaoFeito && (SNEEstado == EstadoServico.Iniciado || SNEEstado == EstadoServico.Parado) && !RequestPrepared;
        public bool VisibleObservacoes => !RequestPrepared;
        public bool VisibleSNEDataUltInicio => SNEDataUltInicio != default(DateTime);
        public bool ModoTesteAtivo => bool.Parse(Preferences.Get("ModoTeste", null, App.SHARED_NAME));

        public int RequestId { get; set; }
        /// <summary>
        /// Changing this flag re-announces every button visibility that checks it, both here and,
        /// through UpdateViewModelSMProperties, in each child street-marketing view model.
        /// </summary>
        public bool RequestPrepared 
        { 
            get => requestPrepared;
            set
            {
                if(SetProperty(ref requestPrepared, value))
                {
                    OnPropertyChanged("VisibleSNEIniciar");
                    OnPropertyChanged("TextSNEIniciar");
                    OnPropertyChanged("VisibleTextSNEIniciar");
                    OnPropertyChanged("VisibleSNEParar");
                    OnPropertyChanged("VisibleSNETerminado");
                    OnPropertyChanged("VisibleSNEMoradasTerminado");
                    OnPropertyChanged("VisibleButtonCancelar");
                    OnPropertyChanged("VisibleButtonEnviar");
                    OnPropertyChanged("TextButtonEnviar");
                    OnPropertyChanged("VisibleObservacoes");

                    UpdateViewModelSMProperties();
                }
            } 
        }
        /// <summary>
        /// Null means no SMS has been sent for the current request. RequestSent and the button and
        /// status texts all derive from this value.
        /// </summary>
        public DateTime? RequestSMSLastSentDate 
        { 
            get => requestSMSLastSentDate;
            set
            {
                if(SetProperty(ref requestSMSLastSentDate, value))
                {
                    OnPropertyChanged("VisibleButtonCancelar");
                    OnPropertyChanged("VisibleButtonEnviar");
                    OnPropertyChanged("VisibleActivityIndicator");
                    OnPropertyChanged("TextButtonEnviar");
                    OnPropertyChanged("RequestSent");
                    OnPropertyChanged("TextLabelStatus");
                }
            } 
        }
        /// <summary>
        /// True when DataStore reports that the request has gone out through every configured
        /// provider number. It switches both the wait time and the delay message.
        /// </summary>
        public bool RequestSMSSentThruAllProviders
        {
            get => requestSMSSentThruAllProviders;
            set
            {
                if(SetProperty(ref requestSMSSentThruAllProviders, value))
                {
                    OnPropertyChanged("TextLabelStatus");
                }
            }
        }
        /// <summary>
        /// This is set only when request state is reloaded or after a successful send, not by a
        /// timer. The view shows a delay only after one of those has run.
        /// </summary>
        public bool RequestDelayed 
        {
            get => requestDelayed;
            set
            {
                if(SetProperty(ref requestDelayed, value))
                {
                    OnPropertyChanged("TextButtonEnviar");
                    OnPropertyChanged("VisibleButtonEnviar");
                    OnPropertyChanged("TextLabelStatus");
                    OnPropertyChanged("VisibleActivityIndicator");
                }
            }
        }
        public string TextRequest
        {
            get => textRequest;
            set
            {
                if(SetProperty(ref textRequest, value))
                {

                }
            }
        }
        /// <summary>
        /// The getter builds one or two lines: a delay message, "sent, please wait" or "click
        /// send", followed by an ERRO line when an error message is held, with the trailing newline
        /// cut off. The setter stores the error message rather than the composed text, so assigning
        /// an empty string clears the error line. For example, delayed, not through all providers
        /// and error "X" gives the retry hint, a newline, then "ERRO: X".
        /// </summary>
        public string TextLabelStatus
        {
            get
            {
                string text = "";
                if (RequestDelayed)
                {
                    if (RequestSMSSentThruAllProviders)
                    {
                        text += "Estamos a ter dificuldades de comunicação com o servidor. Por favor tente novamente mais tarde.";
                    }else
                    {
                        text += "Ainda não recebemos a resposta. Para o caso de o SMS anterior se ter perdido, pode tentar enviar um novo SMS.";
                    }
                    text += Environment.NewLine;
                }else if (RequestSent)
                {
                    text += "Ordem enviada. Por favor aguarde." + Environment.NewLine;
                }else if(!RequestSent)
                {
                    text += "Clique em enviar SMS para enviar esta ordem." + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    text += "ERRO: " + errorMessage + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(text))
                    text = text.Substring(0, text.Length - Environment.NewLine.Length);
                return text;
            }
            set
            {
                if(SetProperty(ref errorMessage, value))
                {
                    OnPropertyChanged("VisibleLabelStatus");
                }
            }
        }

        public bool RequestSent => RequestSMSLastSentDate.HasValue;
        /// <summary>
        /// Gives the seconds to wait for a reply before the request counts as delayed, as used with
        /// AddSeconds below. A different App constant applies once every provider has been tried.
        /// </summary>
        public int RequestTimeToWait => RequestSMSSentThruAllProviders ? App.TEMPO_REENVIO_SMS : App.TEMPO_ENVIO_SMS;

        /// <summary>
        /// Cancel is possible only before the first SMS goes out. Sending is possible before that,
        /// and again once the reply is overdue, when the button reads "Enviar novo SMS".
        /// </summary>
        public bool VisibleButtonCancelar => RequestPrepared && !RequestSent;
        public bool VisibleButtonEnviar => RequestPrepared && (!RequestSent || RequestDelayed);
        public bool VisibleActivityIndicator => RequestSent && !RequestDelayed;
        public string TextButtonEnviar 
        { 
            get 
            {
                if (RequestPrepared)
                {
                    if (RequestSent)
                    {
                        return "Enviar novo SMS";
                    }else
                    {
                        return "Enviar SMS";
                    }
                }else                
                    return "";
            } 
        }
        public bool VisibleLabelStatus => !string.IsNullOrEmpty(TextLabelStatus);

        /// <summary>
        /// The plan is assigned before the collection handler is attached, so the children added by
        /// that first assignment raise no VisibleSM notification.
        /// </summary>
        public PlanoEquipaDetailViewModel(PlanoEquipa planoEquipa=null)
        {
            PlanoEquipa = planoEquipa;
            StreetMarketings.CollectionChanged += StreetMarketings_CollectionChanged;
        }

        /// <summary>
        /// Looks up the plan's unfinished request in DataStore and copies its state into the view
        /// model, or clears every request field when there is none.
        /// </summary>
        public void ResetViewModelRequestProperties()
        {
            ServerRequest unfinishedServerRequest = DataStore.GetUnfinishedServerRequest(PlanoEquipaID);
            if (unfinishedServerRequest!=null)
            {
                RequestId = unfinishedServerRequest.Id;
                RequestPrepared = true;
                RequestSMSLastSentDate = DataStore.GetServerRequestLastSMSSentDate(unfinishedServerRequest.Id);
                // This is computed before RequestDelayed because RequestTimeToWait depends on it.
                RequestSMSSentThruAllProviders = DataStore.GetRequestSentThruAllProviders(unfinishedServerRequest.Id, Preferences.Get("NumerosProvedorSMS", null, App.SHARED_NAME));
                // For example, a last SMS at 10:00:00 with a 60-second wait counts as delayed once
                // the clock passes 10:01:00. With no SMS sent, the request is never delayed.
                RequestDelayed = RequestSMSLastSentDate.HasValue && RequestSMSLastSentDate.Value.AddSeconds(RequestTimeToWait) < DateTime.Now;
                TextRequest = SMSRequest.GetMessageForCommand(unfinishedServerRequest.Command, unfinishedServerRequest.Data);
            }
            else
            {
                RequestId = 0;
                RequestPrepared = false;
                RequestSMSLastSentDate = null;
                RequestSMSSentThruAllProviders = false;
                RequestDelayed = false;
                TextRequest = "";
            }
        }
        /// <summary>
        /// The children's visibility properties read RequestPrepared from this view model and
        /// cannot observe its change themselves, so they are re-announced here.
        /// </summary>
        public void UpdateViewModelSMProperties()
        {
            foreach (var sn in StreetMarketings)
            {
                sn.OnPropertyChangedGlobal();
            }
        }

        private void StreetMarketings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("VisibleSM");
        }

        /// <summary>
        /// Builds and stores a new request for this plan. Its Data is the given credential, or this
        /// plan's own when none is passed, followed by a space and the extra data if any. For
        /// example, Credencial "123" with data "abc" gives "123 abc". It ends by reloading request
        /// state so the new request can show as prepared.
        /// </summary>
        public void PrepareRequest(string command, string credencial=null, string data=null)
        {
            ServerRequest request = new ServerRequest();
            request.ObjectId = PlanoEquipaID;
            request.Command = command;
            if(credencial==null)
            {
                request.Data = Credencial;
            }
            else
            {
                request.Data = credencial;
            }
            if (data != null)
                request.Data += " " + data;
            request.Date = DateTime.Now;
            request.GPSLatitude = 0;
            request.GPSLongitude = 0;
            DataStore.AddServerRequest(request);
            ResetViewModelRequestProperties();
        }
        /// <summary>
        /// Requires an unfinished request for this plan to exist in DataStore. It takes the next
        /// provider number for that request from the configured list, and with none left it reports
        /// an error without sending. On success it records the send time, refreshes the
        /// all-providers flag and clears the delay. The error text, empty on success, always
        /// replaces the held error, and the result is true only when that text is empty.
        /// </summary>
        async public Task<bool> SendRequest()
        {

            ServerRequest serverRequest = DataStore.GetUnfinishedServerRequest(PlanoEquipaID);
            string erro = "";
            string provedor = DataStore.GetNextSMSProvider(serverRequest.Id, Preferences.Get("NumerosProvedorSMS", null, App.SHARED_NAME));
            if (provedor != null)
            {
                erro = await SMSServices.SendRequest(serverRequest, provedor);
            }
            else
            {
                erro = "Neste momento não é possível enviar SMS.";
            }            

            if (string.IsNullOrEmpty(erro))
            {
                RequestSMSLastSentDate = DateTime.Now;
                RequestSMSSentThruAllProviders = DataStore.GetRequestSentThruAllProviders(serverRequest.Id, Preferences.Get("NumerosProvedorSMS", null, App.SHARED_NAME));
                RequestDelayed = false;
            }

            TextLabelStatus = erro;
            return erro == "";
        }
        /// <summary>
        /// Also requires an unfinished request. It deletes that request and reloads request state,
        /// which shows the action buttons again when DataStore returns no other unfinished request.
        /// </summary>
        public void CancelRequest()
        {
            ServerRequest serverRequest = DataStore.GetUnfinishedServerRequest(PlanoEquipaID);
            DataStore.DeleteServerRequest(serverRequest.Id);
            ResetViewModelRequestProperties();
        }
    }
}
