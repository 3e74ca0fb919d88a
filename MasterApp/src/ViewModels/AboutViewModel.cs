/*
 * View model for the About page, giving the installed app's version name through
 * Xamarin.Essentials.
 */
using Xamarin.Essentials;

namespace MasterApp.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public string AppVersion => AppInfo.VersionString;

        public AboutViewModel()
        {
            Title = "Sobre";
        }
    }
}
