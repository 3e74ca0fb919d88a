// Stand-in for Xam.Plugins.Messaging: an SMS sent joins the phone's outbox, which the host prints
// and tests read. Like Android's SmsManager, it refuses an empty number or text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Plugin.Messaging
{
    public class SmsTask
    {
        public bool CanSendSmsInBackground => true;

        /// <summary>
        /// Number and text of each SMS sent, in order.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> Outbox { get; } = new ObservableCollection<KeyValuePair<string, string>>();

        public void SendSmsInBackground(string recipient, string message = null)
        {
            if (string.IsNullOrEmpty(recipient))
                throw new ArgumentException("Invalid destinationAddress");
            if (string.IsNullOrEmpty(message))
                throw new ArgumentException("Invalid message body");
            Outbox.Add(new KeyValuePair<string, string>(recipient, message));
        }
    }

    public class MessagingImplementation
    {
        public SmsTask SmsMessenger { get; } = new SmsTask();
    }

    public static class CrossMessaging
    {
        public static MessagingImplementation Current { get; } = new MessagingImplementation();
    }
}
