// Stand-in for ZXing.Net.Mobile.Forms' scanner page and default overlay: there is no camera; the host
// hands the page what the camera decoded through Decoded, and the page reports it as a scan would.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingDefaultOverlay : Grid
    {
        public bool ShowFlashButton { get; set; }

        public string TopText { get; set; }

        public string BottomText { get; set; }
    }

    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions options;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            this.options = options ?? new MobileBarcodeScanningOptions();
            Content = customOverlay;
        }

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        public Result Result { get; set; }

        public event ScanResultDelegate OnScanResult;

        public void Decoded(Result result)
        {
            var formats = options.PossibleFormats;

            if (result != null && IsScanning && IsAnalyzing
                && (formats == null || formats.Count == 0 || formats.Contains(result.BarcodeFormat)))
                OnScanResult?.Invoke(result);
        }
    }
}
