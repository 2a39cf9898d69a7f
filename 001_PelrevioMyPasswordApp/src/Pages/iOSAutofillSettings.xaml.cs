/*
 * Shows one of two stacks depending on whether the device service reports autofill as enabled, and
 * the button asks that service to open the autofill settings page. The view is refreshed on
 * construction, on each appearance, and then every two seconds until a minute has passed.
 */
using System;
using Pelrevio.MyPasswordApp.Helpers;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Pages
{
	public partial class iOSAutofillSettings : ContentPage
	{
		DateTime TimerStart;
		public iOSAutofillSettings()
		{
			InitializeComponent();
			UpdateSettingsView();
		}

		protected override void OnAppearing()
		{
			UpdateSettingsView();
			TimerStart = DateTime.Now;
			// The timer stops when the callback returns false, once a minute has passed since
			// TimerStart.
			Device.StartTimer(new TimeSpan(0, 0, 2), () =>
			{
				if (DateTime.Now - TimerStart > TimeSpan.FromMinutes(1))
					return false;
				
				UpdateSettingsView();
				return true;
			});
		}

		void UpdateSettingsView()
		{
			if (DependencyService.Get<Services.IDeviceAction>().AutofillEnabled())
			{
				// A HeightRequest of -1 restores automatic sizing, while 0 collapses the hidden
				// stack.
				stkAutofillOn.HeightRequest = -1;
				stkAutofillOn.IsVisible = true;
				stkAutofillOff.HeightRequest = 0;
				stkAutofillOff.IsVisible = false;
			}
			else
			{
				stkAutofillOn.HeightRequest = 0;
				stkAutofillOn.IsVisible = false;
				stkAutofillOff.HeightRequest = -1;
				stkAutofillOff.IsVisible = true;
			}
		}

		void btnOpenSettingsClicked(object sender, EventArgs e)
		{
			DependencyService.Get<Services.IDeviceAction>().OpenAutofillSettingsPage();
		}
	}
}
