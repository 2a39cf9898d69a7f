using System;
using System.Threading.Tasks;
using Pelrevio.MyPasswordApp.Services;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp
{
    public class AuthenticationService
    {
        /// <summary>
        /// Length of the window after a successful local unlock during which no new PIN or scan is
        /// asked for.
        /// </summary>
        private static int _localAuthTimer = 10; // Minutes
        /// <summary>
        /// Starts exactly one window in the past, so the app begins locked. For example, at 12:00
        /// the last auth is set to 11:50, and 10 minutes have passed, which is not less than 10.
        /// </summary>
        private static DateTimeOffset _lastLocalAuth = DateTimeOffset.Now.Add(new TimeSpan(0, -_localAuthTimer, 0));

        public static TaskCompletionSource<bool> task;

        /// <summary>
        /// Property indiciating whether user is authenticated.
        /// </summary>
        public static bool IsAuthenticated
        {
            get
            {
                // With "None" the user always counts as authenticated, whatever the timer says.
                if (AppSettings.SecurityOption == "None") return true;
                else return ((DateTimeOffset.Now - _lastLocalAuth).TotalMinutes < _localAuthTimer);
            }
            set
            {
                // Logging out moves the last auth back a full window, so the check fails right
                // away. The value is also passed to the device-side handler to keep it in step.
                if (!value) _lastLocalAuth = DateTimeOffset.Now.Add(new TimeSpan(0, -_localAuthTimer, 0));
                else _lastLocalAuth = DateTimeOffset.Now;

                DependencyService.Get<IDeviceAction>().SetLastLocalAuthentication(_lastLocalAuth);
            }
        }

        /// <summary>
        /// Perform local authentication to check user
        /// </summary>
        public static Task<bool> Authenticate()
        {
            // Replaced on every call, so a scan or PIN dialog from an earlier call will complete
            // this newer task; the earlier caller gets false rather than waiting forever.
            task?.TrySetResult(false);
            task = new TaskCompletionSource<bool>();

            if (!IsAuthenticated)
            {
                try
                {
                    switch (AppSettings.SecurityOption)
                    {
                        case "None":
                            task.TrySetResult(true);
                            break;
                        case "TouchID":
                        case "TouchID/FaceID":
                            // The fingerprint prompt must run on the main thread. FingerScan
                            // completes the task later.
                            Device.BeginInvokeOnMainThread(FingerScan);
                            break;
                        case "PIN":
                            // The dialog takes the task and is trusted to complete it when the PIN
                            // is entered.
                            PINDialog pinDialog = new PINDialog(task);
                            pinDialog.IsAuthenticating = true;
                            Application.Current.MainPage.Navigation.PushModalAsync(pinDialog);
                            break;
                        default:
                            // An unknown or empty option lets the user through, just as "None"
                            // does.
                            task.TrySetResult(true);
                            break;
                    }
                } 
                catch (Exception e)
                {
                    // If an exception is caught here, the task is never completed and callers
                    // awaiting it wait forever.
                    Logger.WriteLog("Failed on local authentication", e);
                }
            } else task.TrySetResult(true);

            return task.Task;
        }

        /// <summary>
        /// Perform Face/TouchID on devices.
        /// </summary>
        static async void FingerScan()
        {
            try
            {
                // Marked authenticated before the prompt opens. This keeps the app from asking
                // again while the system dialog has focus; the flag is cleared if the scan fails.
                IsAuthenticated = true;
                // Marks that a system dialog is showing. The timer below clears this mark 5
                // seconds after the scan.
                App.SystemDialog = true;

                AuthenticationRequestConfiguration config = new AuthenticationRequestConfiguration("Authenticating", "Scan finger now...");
                FingerprintAuthenticationResult result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(config);

                task.TrySetResult(result.Authenticated);
                if (!result.Authenticated)
                {
                    IsAuthenticated = false;
                }

                // Set delay before resume from log out
                Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                {
                    App.SystemDialog = false;
                    return false;
                });

            }
            catch (Exception e)
            {
                IsAuthenticated = false;
                // No system dialog is left showing, so the mark is cleared at once.
                App.SystemDialog = false;
                // On exception the task completes as not authenticated.
                task.TrySetResult(false);
                Logger.WriteLog("Failed to authenticate on local finger authentication", e);
            }

        }
    }
}
