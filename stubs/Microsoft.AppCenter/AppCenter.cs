// Stand-in for Microsoft.AppCenter and its Analytics, Crashes, Distribute and Push services: no
// network. Start records the services; the install id is made once; the host delivers pushes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly Guid installId = Guid.NewGuid();

        internal static readonly List<Type> Services = new List<Type>();

        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            Services.AddRange(services.Except(Services));
        }

        public static Task<Guid?> GetInstallIdAsync() => Task.FromResult<Guid?>(installId);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}

namespace Microsoft.AppCenter.Distribute
{
    public class Distribute
    {
    }
}

namespace Microsoft.AppCenter.Push
{
    public class PushNotificationReceivedEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public IDictionary<string, string> CustomData { get; set; }
    }

    public class Push
    {
        public static event EventHandler<PushNotificationReceivedEventArgs> PushNotificationReceived;

        /// <summary>
        /// The host delivers a notification; it reaches the app once Push was started.
        /// </summary>
        public static void Deliver(PushNotificationReceivedEventArgs notification)
        {
            if (AppCenter.Services.Contains(typeof(Push)))
                PushNotificationReceived?.Invoke(null, notification);
        }
    }
}
