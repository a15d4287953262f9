// Stand-in for Xamarin.Firebase.Messaging and Xamarin.GooglePlayServices.Basement: the messaging
// service the device delivers tokens and data messages to, and Play services that are present.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage p0) { }
        public virtual void OnNewToken(string p0) { }
    }
}

namespace StandIn
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Firebase.Messaging;

    /// <summary>
    /// Firebase's servers: they hand the app's messaging service its token and its messages.
    /// </summary>
    public static class Cloud
    {
        public static void NewToken(string token) => Deliver(service => service.OnNewToken(token));

        public static void Message(IDictionary<string, string> data) => Deliver(service => service.OnMessageReceived(new RemoteMessage(data)));

        static void Deliver(Action<FirebaseMessagingService> delivery)
        {
            var type = AppPackage.ServiceTypes.FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")))
                ?? throw new InvalidOperationException("the app has no messaging service");
            Looper.Post(() => delivery((FirebaseMessagingService)Activator.CreateInstance(type)));
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// This stub always reports Success and never a user-resolvable error, unlike Play
        /// services, which checks what is installed on the phone.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public Task MakeGooglePlayServicesAvailable(Activity activity) => Task.CompletedTask;
        public bool IsUserResolvableError(int errorCode) => false;
        public string GetErrorString(int errorCode) => "Google Play services error " + errorCode;
    }
}
