// Stand-in for the phone: `AndroidHost [data folder]` starts the app; each line of standard input
// is an incoming SMS; at the end of input the app is paused and stopped. Each SMS that the app
// sends is printed.
using System;
using Plugin.Messaging;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "com.masterapp.droid");
            CrossMessaging.Current.SmsMessenger.Outbox.CollectionChanged += (sender, e) =>
            {
                foreach (var sms in e.NewItems)
                    Console.WriteLine($"SMS sent {sms}");
            };
            Phone.Start(dataFolder);
            string line;
            while ((line = Console.ReadLine()) != null)
                Phone.ReceiveSms(line);
            Phone.Stop();
        }
    }
}
