/*
 * Listens for incoming SMS broadcasts at high priority and joins the text of all message parts in
 * one intent. If the joined text starts with "{" and ends with "}", it is sent through the
 * Xamarin.Forms MessagingCenter under "SMSReceived"; other texts are ignored.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace MasterApp.Droid.BackgroundServices
{
    [BroadcastReceiver(Enabled = true, Label = "SMS Receiver")]
    [IntentFilter(new [] { "android.provider.Telephony.SMS_RECEIVED" }, Priority = (int) IntentFilterPriority.HighPriority)]
    public class SMSReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Bundle bundle = intent.Extras;
            if (bundle == null)
                return;

            var sms = Telephony.Sms.Intents.GetMessagesFromIntent(intent);
            // An intent with no decoded message parts ends here, so nothing is sent.
            if (sms.Count() < 1)
                return;

            // Concatenate the payload from all SMS 
            var buffer = new StringBuilder();
            // A long SMS arrives split into several parts, so the bodies are appended in the order
            // returned before the brace check.
            foreach (SmsMessage m in sms)
            {
                buffer.Append(m.DisplayMessageBody);
            }

            // Get the string out
            var payload = buffer.ToString();

            // See if this is a MasterApp SMS
            if (payload.StartsWith("{") && payload.EndsWith("}"))
            {
                // Send it out for processing
                MessagingCenter.Send<object, string>(this, "SMSReceived", payload);
            }
        }
    }
}
