// Stand-in for Plugin.CurrentActivity, Plugin.Fingerprint and Microsoft.AppCenter (Crashes,
// Analytics) as the app calls them.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using StandIn;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        Context AppContext { get; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new Tracker();

        /// <summary>
        /// Follows the app's activities as they are created and resumed once Init has been called.
        /// </summary>
        class Tracker : ICurrentActivity
        {
            public Activity Activity { get; private set; }
            public Context AppContext => Application.Context;

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
                Activities.Resumed -= OnResumed;
                Activities.Resumed += OnResumed;
            }

            void OnResumed(Activity activity)
            {
                if (!(activity is SystemActivity))
                    Activity = activity;
            }
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    /// <summary>
    /// Succeeded has the number that the app's own success status has.
    /// </summary>
    public enum FingerprintAuthenticationResultStatus
    {
        Unknown = 0,
        Succeeded = 1,
        Failed = 2,
        Canceled = 3,
        NotAvailable = 4
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public string CancelTitle { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    using Plugin.Fingerprint.Abstractions;

    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new Sensor();

        /// <summary>
        /// The resolver is ignored in this stub, unlike Plugin.Fingerprint, which keeps it to find
        /// the activity that hosts the prompt.
        /// </summary>
        public static void SetCurrentActivityResolver(Func<Activity> resolver) { }

        /// <summary>
        /// The device's biometric sensor; the prompt waits for the user's touch.
        /// </summary>
        class Sensor : IFingerprint
        {
            /// <summary>
            /// allowAlternativeAuthentication is ignored in this stub, unlike Plugin.Fingerprint,
            /// where it lets the device PIN or pattern count as available.
            /// </summary>
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) =>
                Task.FromResult(Handset.BiometryAvailable);

            public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancellationToken = default)
            {
                if (!Handset.BiometryAvailable)
                    return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable, ErrorMessage = "Biometric authentication is not available." };
                var touch = new TaskCompletionSource<string>();
                Handset.Fingerprint = touch;
                Handset.FingerprintPrompt = $"{config.Title} [{config.CancelTitle ?? "Cancel"}]";
                using (cancellationToken.Register(() => touch.TrySetResult("cancel")))
                {
                    var answer = await touch.Task;
                    Handset.Fingerprint = null;
                    switch (answer)
                    {
                        case "ok":
                            return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Succeeded };
                        case "fail":
                            return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Failed, ErrorMessage = "Not recognised." };
                        default:
                            return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Canceled, ErrorMessage = "Canceled by the user." };
                    }
                }
            }
        }
    }
}

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Start does nothing in this stub, unlike the App Center SDK, which starts the given
        /// services with the secret.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Crash reporting: each report is written to standard error.
    /// </summary>
    public static class Crashes
    {
        /// <summary>
        /// Nothing is stored or uploaded in this stub, unlike the App Center SDK, which queues the
        /// error report for sending.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : " " + string.Join(", ", properties);
            Console.Error.WriteLine($"[crash report] {exception.GetType().Name}: {exception.Message}{details}");
            Handset.Log($"crash report: {exception.GetType().Name}: {exception.Message}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
