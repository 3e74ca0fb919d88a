/*
 * View model for one street-marketing entry inside a team plan's detail view. It turns the entry's
 * state into a description and into which start, stop and finish actions are visible. Visibility
 * also depends on the parent's RequestPrepared, so PlanoEquipaDetailViewModel must be set before
 * these properties are read. The parent calls OnPropertyChangedGlobal when that flag changes.
 */
using MasterAppLib.Model;

namespace MasterApp.ViewModels
{
    public class PlanoEquipaSMDetailViewModel : BaseViewModel
    {
        public PlanoEquipaDetailViewModel PlanoEquipaDetailViewModel { get; set; }
        public string Credencial { get; set; }
        public int PlanoEquipaId { get; set; }
        private EstadoServico smEstado;

        public EstadoServico SMEstado 
        { 
            get => smEstado;
            set
            {
                // A state change re-announces every dependent property through the same method the
                // parent uses.
                if (SetProperty(ref smEstado, value))
                {
                    OnPropertyChangedGlobal();
                }
            }
        }
        public string DescrSMEstado 
        { 
            get
            {
                string str = "";
                // Na matches no case and gives an empty description.
                switch (SMEstado)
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
        public bool VisibleSMIniciar => (SMEstado == EstadoServico.NaoIniciado || SMEstado == EstadoServico.Parado) && !PlanoEquipaDetailViewModel.RequestPrepared;
        public bool VisibleSMParar => SMEstado == EstadoServico.Iniciado && !PlanoEquipaDetailViewModel.RequestPrepared;
        public bool VisibleSMTerminado => SMEstado == EstadoServico.Iniciado && !PlanoEquipaDetailViewModel.RequestPrepared;

        public void OnPropertyChangedGlobal()
        {
            OnPropertyChanged("DescrSMEstado");
            OnPropertyChanged("VisibleSMIniciar");
            OnPropertyChanged("VisibleSMParar");
            OnPropertyChanged("VisibleSMTerminado");
            OnPropertyChanged("IconEstado");
        }
    }
}
