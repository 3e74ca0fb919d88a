// Stand-in for the phone that runs the Android app: it gives the app its data folder, starts the
// activity marked MainLauncher and delivers incoming SMS to the receivers that listen for them.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Telephony = Android.Provider.Telephony;

namespace AndroidHost
{
    public static class Phone
    {
        /// <summary>
        /// How many characters one part of a long SMS carries.
        /// </summary>
        public const int SmsPartLength = 153;

        static readonly Assembly App = typeof(MasterApp.Droid.MainActivity).Assembly;

        public static Activity Activity { get; private set; }

        /// <summary>
        /// The app's data folder becomes its LocalApplicationData, then its main activity is created,
        /// started and resumed.
        /// </summary>
        public static Activity Start(string dataFolder)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Directory.CreateDirectory(dataFolder).FullName);
            var type = App.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity = (Activity)Activator.CreateInstance(type);
            Activity.PerformCreate(null);
            Activity.PerformStart();
            Activity.PerformResume();
            return Activity;
        }

        /// <summary>
        /// Delivers an incoming SMS, in parts, to every receiver of SMS_RECEIVED, highest priority
        /// first.
        /// </summary>
        public static void ReceiveSms(string text)
        {
            var pdus = text.Chunk(SmsPartLength).Select(part => new string(part)).ToArray();
            var extras = new Bundle();
            extras.PutStringArray("pdus", pdus);
            var intent = new Intent(Telephony.Sms.Intents.SmsReceivedAction).PutExtras(extras);
            var receivers = App.GetTypes()
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t))
                .Select(t => (Type: t, Filter: t.GetCustomAttributes<IntentFilterAttribute>().FirstOrDefault(f => f.Actions.Contains(intent.Action))))
                .Where(r => r.Filter != null)
                .OrderByDescending(r => r.Filter.Priority);
            foreach (var receiver in receivers)
                ((BroadcastReceiver)Activator.CreateInstance(receiver.Type)).OnReceive(Activity, intent);
        }

        public static void Stop()
        {
            Activity.PerformPause();
            Activity.PerformStop();
        }
    }
}
