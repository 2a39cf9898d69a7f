// Stand-in for the Plugin.Fingerprint library (not served by any registry), written from the app's
// callers: the Android device's fingerprint sensor. It is available when the device has a finger
// enrolled; a scan waits for the device user to touch the sensor and answers with that finger.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static FingerprintSensor Current { get; } = new FingerprintSensor();
    }

    public class FingerprintSensor : IFingerprint
    {
        TaskCompletionSource<FingerprintAuthenticationResult> scan;

        /// <summary>Whether the device user has enrolled a finger.</summary>
        public bool FingerEnrolled { get; set; } = true;

        /// <summary>The open prompt, or null when no scan is waiting.</summary>
        public AuthenticationRequestConfiguration Prompt { get; private set; }

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(FingerEnrolled);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            Prompt = authRequestConfig;
            scan = new TaskCompletionSource<FingerprintAuthenticationResult>();
            return scan.Task;
        }

        /// <summary>The device user touches the sensor with an enrolled finger or another one.</summary>
        public void Touch(bool enrolledFinger)
        {
            var waiting = scan;
            if (waiting == null)
                return;
            scan = null;
            Prompt = null;
            waiting.TrySetResult(new FingerprintAuthenticationResult { Authenticated = enrolledFinger && FingerEnrolled });
        }
    }
}
