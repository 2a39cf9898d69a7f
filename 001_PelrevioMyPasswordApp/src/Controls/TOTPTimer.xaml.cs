using ProgressRingControl.Forms.Plugin;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TOTPTimer : ContentView
    {
        /// <summary>
        /// Default is black, but the ring colour is only pushed to the control when this value
        /// changes, so Init must set a colour for it to apply.
        /// </summary>
        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create("ProgressColor", typeof(Color), typeof(TOTPTimer), Color.Black, BindingMode.OneWay, propertyChanged: OnProgressColorChanged);

        private static void OnProgressColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var totpTimerControl = bindable as TOTPTimer;

            if (totpTimerControl == null)
            {
                return;
            }

            // Forwards the bindable value to the ProgressRing, which has no binding of its own
            // here.
            totpTimerControl.totpTimer.RingProgressColor = (Color)newValue;
        }

        public Color ProgressColor
        {
            get { return (Color)GetValue(ProgressColorProperty); }
            set { SetValue(ProgressColorProperty, value); }
        }

        /// <summary>
        /// Not read anywhere in this class; visibility is driven by ShowTimer.
        /// </summary>
        public bool Show = false;
        /// <summary>
        /// Must be assigned before the countdown first reaches zero, or the tick will throw on the
        /// null handler.
        /// </summary>
        public EventHandler newCodeEvent;

        private int timer;
        private const int VALID_CODE_LENGTH = 30;
        private CancellationTokenSource cancellation;
        private bool isTotpTimerSetup = false;

        /// <summary>
        /// Seconds until the current 30-second code window ends and the next code is due.
        /// </summary>
        private static int SecondsLeftInWindow => VALID_CODE_LENGTH - (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() % VALID_CODE_LENGTH);

        public TOTPTimer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before ShowTimer or CancelTimer, since both rely on the cancellation source
        /// created here.
        /// </summary>
        public void Init(bool isEdit)
        {
            // A fresh source each call, so a timer cancelled earlier can be started again after
            // Init.
            cancellation = new CancellationTokenSource();

            if (isEdit)
            {
                ProgressColor = Color.FromHex("#E8E8E8");
            }
            else
            {
                ProgressColor = Color.White;
            }
        }

        public void CancelTimer()
        {
            cancellation.Cancel();
        }

        public void ShowTimer(bool showTimer)
        {
            grdTOTPTimer.IsVisible = showTimer;

            if (showTimer)
            {
                SetupTotpTimer();
            }
        }

        /// <summary>
        /// Guarded by isTotpTimerSetup so repeated ShowTimer(true) calls never start a second
        /// ticking timer.
        /// </summary>
        void SetupTotpTimer()
        {
            if (!isTotpTimerSetup)
            {
                // The countdown runs to the end of the current 30-second code window, so the new
                // code is fetched when the window changes.
                timer = SecondsLeftInWindow;
                // Resetting Progress to 0 and animating to 1 replays the 30000 ms ring animation
                // from the XAML, matching the 30-second countdown.
                totpTimer.Progress = 0;
                totpTimer.AnimatedProgress = 1;

                // Ticks once a second; returning false stops Device.StartTimer.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    timer--;

                    // At the end of the window the counter wraps back to the next window's end, the
                    // ring restarts and listeners are told a new code is due, unless the timer was
                    // hidden, which stops it below.
                    if (timer <= 0 && grdTOTPTimer.IsVisible)
                    {
                        timer = SecondsLeftInWindow;
                        totpTimer.Progress = 0;
                        totpTimer.AnimatedProgress = 1;
                        newCodeEvent.Invoke(this, new EventArgs());
                    }

                    // Cancellation and hiding are checked only on a tick, so the timer stops up to
                    // a second after CancelTimer or ShowTimer(false).
                    if (cancellation.IsCancellationRequested || !grdTOTPTimer.IsVisible)
                    {
                        // Clearing the flag lets a later ShowTimer(true) start a new timer.
                        isTotpTimerSetup = false;
                        return false;
                    }

                    return true;
                });

                // Set right after scheduling, before the first tick runs a second later.
                isTotpTimerSetup = true;
            }
        }
    }
}
