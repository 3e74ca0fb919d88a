// Stand-in for Syncfusion's licence registration: no key is valid here; it only says so on the debug
// output, and the controls keep working.
using System.Diagnostics;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string key)
        {
            Debug.WriteLine("Syncfusion licence key is not valid.");
        }
    }
}
