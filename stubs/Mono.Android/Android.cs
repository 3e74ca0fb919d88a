// Stand-in for Mono.Android: the Android API that the app's Android project uses. The host plays
// the system: it drives an activity's lifecycle through the Perform methods, as Android's activity
// thread does, and hands incoming SMS to the receivers in an Intent.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Telephony;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Xamarin.Android updates the ids of referenced libraries' resources here; the app
        /// references none, so nothing changes.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutStringArray(string key, string[] value) => values[key] = value;

        public string[] GetStringArray(string key) => values.TryGetValue(key, out var value) ? value as string[] : null;
    }
}

namespace Android.Content
{
    public abstract class Context
    {
    }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Bundle Extras { get; private set; }

        public Intent PutExtras(Bundle extras)
        {
            Extras = extras;
            return this;
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public enum IntentFilterPriority
    {
        LowPriority = -1000,
        HighPriority = 1000
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
    }
}

namespace Android.Telephony
{
    public class SmsMessage
    {
        internal SmsMessage(string body)
        {
            DisplayMessageBody = body;
        }

        public string DisplayMessageBody { get; }
    }
}

namespace Android.Provider
{
    public static class Telephony
    {
        public static class Sms
        {
            public static class Intents
            {
                public const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";

                /// <summary>
                /// The parts of an incoming SMS, which the intent carries under "pdus".
                /// </summary>
                public static SmsMessage[] GetMessagesFromIntent(Intent intent) =>
                    (intent.Extras?.GetStringArray("pdus") ?? new string[0]).Select(pdu => new SmsMessage(pdu)).ToArray();
            }
        }
    }
}
