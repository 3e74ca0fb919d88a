using System;
using System.Linq;
using MasterApp.Views;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace MasterApp.Tests
{
    public class ExploreTests
    {
        readonly ITestOutputHelper o;
        public ExploreTests(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Explore()
        {
            var home = Phone.Home();
            o.WriteLine("shown " + Phone.Shown);
            var toolbar = home.ToolbarItems.Single();
            ((IMenuItemController)toolbar).Activate();
            o.WriteLine("shown after scan " + Phone.Shown);
            var scan = (ZXingScannerPage)Phone.Shown;
            o.WriteLine("scanning " + scan.IsScanning);
            scan.Decoded(new Result("M-PE:1:{\"Nome\":\"Plano A\",\"Credencial\":\"CR1\",\"SNEEstado\":\"NaoIniciado\",\"SNEMoradasEstado\":\"NaoFeito\",\"StreetMarketings\":[{\"Credencial\":\"SM1\",\"SMEstado\":\"NaoIniciado\"}]}", null, null, BarcodeFormat.QR_CODE));
            o.WriteLine("shown after decode " + Phone.Shown);
            var detail = (PlanoEquipaDetailPage)Phone.Shown;
            o.WriteLine(string.Join(",", Phone.Buttons(detail).Select(b => b.Text)));
            Phone.Click(detail, "INICIAR SECTOR");
            o.WriteLine(string.Join(",", Phone.Buttons(detail).Select(b => b.Text)));
            Phone.Click(detail, "Enviar SMS");
            o.WriteLine(detail.viewModel.TextLabelStatus);
            o.WriteLine(string.Join(",", Plugin.Messaging.CrossMessaging.Current.SmsMessenger.Outbox));
            o.WriteLine(Phone.Console);
        }
    }
}
