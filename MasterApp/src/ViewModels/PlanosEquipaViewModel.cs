/*
 * Lists team plans for the current test mode as detail view models, newest first by Id. It also
 * supplies filters that split them into in-progress and finished plans. LoadItemsCommand rebuilds
 * the list from DataStore and clears the application's cached detail pages first.
 */
using MasterApp.Data;
using MasterApp.Model;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace MasterApp.ViewModels
{
    public class PlanosEquipaViewModel : BaseViewModel
    {
        ObservableCollection<PlanoEquipaDetailViewModel> planoEquipaDetailViewModels = new ObservableCollection<PlanoEquipaDetailViewModel>();
        public Command LoadItemsCommand { get; set; }
        public ObservableCollection<PlanoEquipaDetailViewModel> PlanoEquipaDetailViewModels { get => planoEquipaDetailViewModels;
            set => SetProperty(ref planoEquipaDetailViewModels, value); }

        PlanoEquipaDetailViewModel selectedItem;
        public PlanoEquipaDetailViewModel SelectedItem { get => selectedItem;
            set => SetProperty(ref selectedItem, value); }
        public PlanosEquipaViewModel()
        {
            Title = "Planos de Equipa";
            LoadItemsCommand = new Command(() => ExecuteLoadItemsCommand());
        }
        /// <summary>
        /// The filters expect a PlanoEquipaDetailViewModel, and any other object makes the cast
        /// throw.
        /// </summary>
        public bool FilterPlanosEmCurso(object obj)
        {
            PlanoEquipaDetailViewModel pevm = (PlanoEquipaDetailViewModel)obj;
            return !pevm.PlanoEquipaFeito;
        }
        public bool FilterPlanosFeitos(object obj)
        {
            PlanoEquipaDetailViewModel pevm = (PlanoEquipaDetailViewModel)obj;
            return pevm.PlanoEquipaFeito;
        }
        void ExecuteLoadItemsCommand()
        {
            // IsRefreshing keeps a second load from starting while one runs. It is reset in
            // finally, even when loading fails.
            if (IsRefreshing)
                return;

            IsRefreshing = true;

            try
            {
                App.PlanoEquipaDetailPages.Clear();
                PlanoEquipaDetailViewModels.Clear();
                bool modoTeste = bool.Parse(Preferences.Get("ModoTeste", null, App.SHARED_NAME));
                IOrderedEnumerable<PlanoEquipa> planosEquipa = DataStore.GetPlanosEquipaByModoTeste(modoTeste).OrderByDescending(p => p.Id);
                foreach (PlanoEquipa p in planosEquipa)
                {
                    PlanoEquipaDetailViewModels.Add(new PlanoEquipaDetailViewModel(p));
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }
    }
}
