/*
 * Lists team plans in two filtered lists (in progress and done), opens a detail page for a
 * selected plan, and adds plans by scanning a QR code. AddItem_Clicked checks camera permission
 * and pushes a modal scanner. ScanPage_OnScanResult parses the text with TryParseQRCode, finds or
 * creates the plan in DataStore, stores it in the planoEquipa field and pops the modal.
 * ScanPage_Disappearing then pushes that plan's detail page. Detail pages are cached app-wide by
 * plan Id, and their view models are kept in viewModel.PlanoEquipaDetailViewModels.
 */
using MasterApp.Data;
using MasterApp.Model;
using MasterApp.Utils;
using MasterApp.ViewModels;
using System;
using System.Linq;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ZXing.Mobile;
using ZXing;
using MasterAppLib.Model;

namespace MasterApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanosEquipaPage : ContentPage
    {
        private PlanosEquipaViewModel viewModel;
        /// <summary>
        /// Test mode read from the shared ModoTeste preference, which must already hold boolean
        /// text for Boolean.Parse to succeed; OnAppearing compares against it to detect a change.
        /// </summary>
        private Boolean modoTeste;
        /// <summary>
        /// Stops a second tap from pushing another scanner while one is open; set before the push
        /// and reset only in ScanPage_Disappearing.
        /// </summary>
        private Boolean scanningQRCode = false;
        /// <summary>
        /// Hands the scanned plan from the result handler to the disappearing handler; cleared
        /// before each scan so a cancelled or failed scan opens no detail page.
        /// </summary>
        private PlanoEquipa planoEquipa;
        private ZXingScannerPage scanPage = null;

        public PlanosEquipaPage ()
        {
            InitializeComponent ();

            modoTeste = Boolean.Parse(Preferences.Get("ModoTeste", null, App.SHARED_NAME));

            BindingContext = viewModel = new PlanosEquipaViewModel();

            // Both lists use the same data source items but different view-model predicates, so
            // each item shows in at most one list; RefrescarFiltros must be called after a plan's
            // status changes to re-sort it.
            this.planosEmCurso.DataSource.Filter = viewModel.FilterPlanosEmCurso;
            this.planosFeitos.DataSource.Filter = viewModel.FilterPlanosFeitos;

            this.RefrescarFiltros();

            viewModel.LoadItemsCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Boolean modoTeste = Boolean.Parse(Preferences.Get("ModoTeste", null, App.SHARED_NAME));

            // Reloads only when test mode was toggled while away, so an ordinary return to this
            // page does not re-query the store.
            if (this.modoTeste != modoTeste)
            {
                this.modoTeste = modoTeste;
                viewModel.LoadItemsCommand.Execute(null);
            }
        }


        public void RefrescarFiltros()
        {
            this.planosEmCurso.DataSource.RefreshFilter();
            this.planosFeitos.DataSource.RefreshFilter();
        }

        async void OnItemSelected(object sender, ItemSelectionChangedEventArgs e)
        {
            if (viewModel.SelectedItem != null)
            {
                PlanoEquipa planoEquipa = viewModel.SelectedItem.PlanoEquipa;

                if (planoEquipa != null)
                {
                    var planoEquipaDetailPage = GetPlanoEquipaDetailPage(planoEquipa);

                    // Pushes only if the cached page is not already in a navigation stack (Parent
                    // is null) and this page is on top, so repeated selection events cannot push
                    // the same page twice.
                    if (planoEquipaDetailPage.Parent == null && Navigation.NavigationStack.LastOrDefault().GetType() == typeof(PlanosEquipaPage))
                    {
                        await Navigation.PushAsync(planoEquipaDetailPage);
                    }
                }
            }

            // Clearing the selection lets the same item be tapped again later.
            viewModel.SelectedItem = null;
        }

        /// <summary>
        /// Looks first in the app-wide page cache by plan Id, then reuses a matching detail view
        /// model, and only otherwise creates one and inserts it at index 0. A newly built page is
        /// cached, so later selections and scans of the same plan reuse it.
        /// </summary>
        private PlanoEquipaDetailPage GetPlanoEquipaDetailPage(PlanoEquipa planoEquipa)
        {
            PlanoEquipaDetailPage planoEquipaDetailPage;

            if (App.PlanoEquipaDetailPages.ContainsKey(planoEquipa.Id))
            {
                planoEquipaDetailPage = App.PlanoEquipaDetailPages[planoEquipa.Id];
            }
            else
            {
                PlanoEquipaDetailViewModel detailViewModel = viewModel.PlanoEquipaDetailViewModels.FirstOrDefault(p => p.PlanoEquipaID == planoEquipa.Id);
                if (detailViewModel == null)
                {
                    detailViewModel = new PlanoEquipaDetailViewModel(planoEquipa);
                    viewModel.PlanoEquipaDetailViewModels.Insert(0, detailViewModel);
                }

                planoEquipaDetailPage = new PlanoEquipaDetailPage(detailViewModel);
                App.PlanoEquipaDetailPages.Add(planoEquipa.Id, planoEquipaDetailPage);
            }

            return planoEquipaDetailPage;
        }


        async void AddItem_Clicked(object sender, EventArgs e)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();

            if (status != PermissionStatus.Granted)
                status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();

            // Unknown is treated like Granted, so the scanner is still tried; only other statuses
            // show the explanation alert.
            if (status == PermissionStatus.Granted || status == PermissionStatus.Unknown)
            {
                if (!scanningQRCode)
                {
                    scanningQRCode = true;

                    // Restricts decoding to QR codes, with TryHarder spending more effort per
                    // frame.
                    var options = new MobileBarcodeScanningOptions
                    {
                        TryHarder = true,
                        PossibleFormats = new System.Collections.Generic.List<BarcodeFormat>
                        {
                            BarcodeFormat.QR_CODE
                        }
                    };

                    ZXingDefaultOverlay overlay = new ZXingDefaultOverlay
                    {
                        ShowFlashButton = false,
                        TopText = "Alinhe o QRCode dentro da janela.",
                        BottomText = "Se estiver desfocado, toque na imagem do QRCode."
                    };
                    overlay.BindingContext = overlay;

                    // Reset so that only a successful scan in this session leads to a detail page.
                    planoEquipa = null;
                    scanPage = new ZXingScannerPage(options, overlay);
                    scanPage.Appearing += ScanPage_Appearing;
                    scanPage.OnScanResult += ScanPage_OnScanResult;
                    scanPage.Disappearing += ScanPage_Disappearing;

                    await Navigation.PushModalAsync(scanPage);
                }
            }
            else
            {
                await DisplayAlert("Permissão para usar a Câmara", "Para ler QRCodes, e só para isso, a App precisa de permissão para usar a câmara. Sem usar a câmara, a App não consegue \"ver\" o QRCode.", "OK");
            }
        }

        private void ScanPage_Appearing(object sender, EventArgs e)
        {
            base.OnAppearing();

            scanPage.IsScanning = true;
        }

        private void ScanPage_OnScanResult(Result result)
        {
            // Stops frame analysis at once, so more frames are not decoded while this result is
            // handled.
            scanPage.IsAnalyzing = false;
            scanPage.Result = result;

            // Parsing, storage and navigation run on the main thread because this callback comes
            // from the scanner.
            Device.BeginInvokeOnMainThread(async () =>
            {
                string erro;
                PlanoEquipaQRCode planoEquipaQRCode = TryParseQRCode(result.Text, out erro);

                if (planoEquipaQRCode != null)
                {
                    // A plan with the same credential and test mode is reused; otherwise one is
                    // built from the QR fields, with one PlanoEquipaSM per street-marketing entry,
                    // and saved.
                    planoEquipa = DataStore.GetPlanoEquipaByCredencial(planoEquipaQRCode.Credencial, modoTeste);
                    if (planoEquipa == null)
                    {
                        planoEquipa = new PlanoEquipa
                        {
                            CreationDate = DateTime.Now,
                            ModoTeste = modoTeste,
                            Nome = planoEquipaQRCode.Nome,
                            Credencial = planoEquipaQRCode.Credencial,
                            PlanoEquipaFeito = planoEquipaQRCode.PlanoEquipaFeito,
                            SNEDataUltInicio = planoEquipaQRCode.SNEDataUltInicio,
                            SNEEstado = planoEquipaQRCode.SNEEstado,
                            SNEMoradasEstado = planoEquipaQRCode.SNEMoradasEstado
                        };
                        foreach (StreetMarketingQRCode sm in planoEquipaQRCode.StreetMarketings)
                        {
                            planoEquipa.StreetMarketings.Add(new PlanoEquipaSM
                            {
                                Credencial = sm.Credencial,
                                SMEstado = sm.SMEstado
                            });
                        }

                        DataStore.AddPlanoEquipa(planoEquipa);
                    }

                    // Popping the modal raises ScanPage_Disappearing, which opens the detail page
                    // for planoEquipa.
                    await Navigation.PopModalAsync();
                }
                else
                {
                    // The scanner is popped before the alert so the message appears over this
                    // page; planoEquipa stays null, so no detail page follows.
                    await Navigation.PopModalAsync();
                    await DisplayAlert("Não foi possível ler o QRCode", erro, "OK");
                }
            });
        }

        private void ScanPage_Disappearing(object sender, EventArgs e)
        {
            scanPage.IsScanning = false;

            base.OnDisappearing();

            if (planoEquipa != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PlanoEquipaDetailPage planoEquipaDetailPage = GetPlanoEquipaDetailPage(planoEquipa);
                    await Navigation.PushAsync(planoEquipaDetailPage);
                });
            }

            // Unlocks AddItem_Clicked for the next scan.
            scanningQRCode = false;
        }

        /// <summary>
        /// Expects "M-PE:&lt;format id&gt;:&lt;json&gt;". For "M-PE:12:{"a":"b:c"}" the split gives
        /// four parts; parts from index 2 are rejoined with ':' to restore {"a":"b:c"}, and format
        /// 12 is checked against the app build number.
        /// </summary>
        private PlanoEquipaQRCode TryParseQRCode(string resultText, out string erro)
        {
            string erroQRCodeInvalido = "Este QRCode não é válido.";

            string[] partes = resultText.Split(':');

            if (partes.Length < 3 || (partes[0] != "M-PE") || !int.TryParse(partes[1], out int formatIdQRCode))
            {
                erro = erroQRCodeInvalido;
                return null;
            }

            // The build string must be numeric; this parse is outside the try block. With build 11
            // and format 12, the user is asked to update.
            int formatIdApp = int.Parse(AppInfo.BuildString);
            if (formatIdApp < formatIdQRCode)
            {
                erro = "Antes de ler este QRCode, tem de fazer a atualização da App.";
                return null;
            }

            string json = string.Join(":", partes.Skip(2));

            try
            {
                PlanoEquipaQRCode planoEquipaQRCode = PlanoEquipaQRCode.Deserialize(json);

                // Replaces the stored SMS provider numbers only when the QR's series number is
                // higher than the stored one (default 0): stored 3 and QR "5" stores 5 with the
                // new numbers, while QR "2" leaves both unchanged.
                if (planoEquipaQRCode.NumeroSerieNumerosSMS != null)
                {
                    int iNumSerieNumerosProvedorSMS = int.Parse(Preferences.Get("NumSerieNumerosProvedorSMS", "0", App.SHARED_NAME));
                    int iNumSerieNumerosSMS = int.Parse(planoEquipaQRCode.NumeroSerieNumerosSMS);

                    if (iNumSerieNumerosProvedorSMS < iNumSerieNumerosSMS)
                    {
                        Preferences.Set("NumSerieNumerosProvedorSMS", iNumSerieNumerosSMS.ToString(), App.SHARED_NAME);
                        Preferences.Set("NumerosProvedorSMS", planoEquipaQRCode.NumerosSMS, App.SHARED_NAME);
                    }
                }

                erro = "";
                return planoEquipaQRCode;
            }
            catch
            {
                erro = erroQRCodeInvalido;
                return null;
            }
        }
    }
}
