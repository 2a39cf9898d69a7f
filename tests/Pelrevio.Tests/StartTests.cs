/*
 * Starts the app through the Phone device, once from the launcher and once from an autofill intent
 * carrying extras, and checks the page shown and the autofill settings. Each autofill start opens
 * the picker, clears the session flag and domain once it has read them, and keeps the tags until a
 * later launcher start empties them.
 */
using System.Linq;
using Pelrevio.MyPasswordApp;
using Pelrevio.MyPasswordApp.Pages;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Pelrevio.Tests
{
    /// <summary>The app's start on the device, from the launcher and from an autofill intent.</summary>
    [Collection("app")]
    public class StartTests
    {
        readonly Phone phone;

        public StartTests(VaultServer server)
        {
            phone = new Phone(server);
        }

        [Fact]
        public void FirstRunOpensTheSignInChoice()
        {
            string screen = phone.Device.Start();

            Assert.Contains("Log in with Pelrevio", screen);
            // Showing the sign-in choice once is enough to clear the first-run flag.
            Assert.False(AppSettings.FirstRun);
        }

        [Fact]
        public void AutofillExtrasOpenThePickerOnceAndALauncherStartClearsThem()
        {
            var intent = new Android.Content.Intent();
            intent.PutExtra("SelectingPasswordForAutoSelect", true);
            intent.PutExtra("AutofillDomain", "example.com");
            intent.PutExtra("AutofillTags", new[] { "example.com", "example" });

            // A launcher start comes first, so the intent start below runs in an app that is
            // already started.
            phone.Device.Start();
            phone.Device.Start(intent);

            Assert.IsType<AutofillNavigationPage>(MainLooper.Invoke(() => Xamarin.Forms.Application.Current.MainPage));
            Assert.False(AppSettings.AutofillSession);
            // The domain has been read and cleared, while the tags are kept for the picker.
            Assert.Equal("", AppSettings.AutofillDomain);
            Assert.Equal(new[] { "example.com", "example" }, AppSettings.AutofillDomainTags.ToArray());

            Assert.Contains("Log in with Pelrevio", phone.Device.Start());
            // A plain launcher start clears the tags left by the autofill start.
            Assert.Empty(AppSettings.AutofillDomainTags);
        }
    }
}
