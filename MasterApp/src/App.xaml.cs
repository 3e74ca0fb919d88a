using MasterApp.Data;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Distribute;
using Microsoft.AppCenter.Push;
using MasterApp.Views;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Essentials;
using MasterApp.Utils;
using Syncfusion.Licensing;

namespace MasterApp
{
	public partial class App : Application
	{
        /// <summary>
        /// Every preference here is stored under this name, so changing it hides the values saved
        /// by earlier runs.
        /// </summary>
        public const string SHARED_NAME = "MasterAppPreferences";

		public const int TEMPO_ENVIO_SMS = 120; // 2 min
		public const int TEMPO_REENVIO_SMS = 300; // 5 min

		public App()
		{
            // Syncfusion needs the license registered before any of its controls are created, so
            // this stays ahead of InitializeComponent.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

			InitializeComponent();

			// The database must exist before the old plans are deleted and before the main page is
			// built.
			DataStore.InitializeDatabase();

			// Verificar ID do utilziador, e gerar um guid caso não tenha
			if (!Preferences.ContainsKey("AppID", SHARED_NAME))
			{
                Preferences.Set("AppID", (string)ShortGuid.NewGuid(), SHARED_NAME);
			}

			// Defaults are written only when the key is missing, so values changed later survive
			// restarts.
			if (!Preferences.ContainsKey("NumerosProvedorSMS", SHARED_NAME))
			{
				// DEFAULT
                Preferences.Set("NumerosProvedorSMS", "900000001;900000002", SHARED_NAME);
			}

			if (!Preferences.ContainsKey("NumSerieNumerosProvedorSMS", SHARED_NAME))
			{
                Preferences.Set("NumSerieNumerosProvedorSMS", "0", SHARED_NAME);
			}

			if (!Preferences.ContainsKey("TesteSMS", SHARED_NAME))
			{
                // Booleans are stored as text ("False"), so readers must parse the string.
                Preferences.Set("TesteSMS", false.ToString(), SHARED_NAME);
			}

			if (!Preferences.ContainsKey("ModoTeste", SHARED_NAME))
			{
                Preferences.Set("ModoTeste", false.ToString(), SHARED_NAME);
            }

			DataStore.DeleteOldPlanosEquipa();
			MainPage = new MainPage();
		}

		/// <summary>
		/// Lo pages params for cache reasons on planoequipa pages
		/// </summary>
		public static Dictionary<int, PlanoEquipaDetailPage> PlanoEquipaDetailPages = new Dictionary<int, PlanoEquipaDetailPage>();

		protected override void OnStart()
		{
			// Handle when your app starts
			if (!AppCenter.Configured)
			{
                // Push handlers must be attached before AppCenter.Start. The guard stops a second
                // handler from being added.
                Push.PushNotificationReceived += (sender, e) =>
                {
                    // Add the notification message and title to the message
                    var summary = $"Push notification received:" +
                                        $"\n\tNotification title: {e.Title}" +
                                        $"\n\tMessage: {e.Message}";

                    // If there is custom data associated with the notification,
                    // print the entries
                    if (e.CustomData != null)
                    {
                        summary += "\n\tCustom data:\n";
                        foreach (var key in e.CustomData.Keys)
                        {
                            summary += $"\t\t{key} : {e.CustomData[key]}\n";
                        }
                    }

                    // Send the notification summary to debug output
                    System.Diagnostics.Debug.WriteLine(summary);
                };
            }

            AppCenter.Start("android=YOUR_ANDROID_APP_SECRET;" +
                  "ios=YOUR_IOS_APP_SECRET",
                  typeof(Distribute), typeof(Analytics), typeof(Crashes), typeof(Push));

            // This does not block startup. The ID is written to the debug output once available.
            AppCenter.GetInstallIdAsync().ContinueWith(id =>
            {
                Debug.WriteLine(id.Result);
            });

        }

		protected override void OnSleep()
		{
			// Handle when your app sleeps

		}

		protected override void OnResume()
		{
			// Handle when your app resumes
		}
	}
}
