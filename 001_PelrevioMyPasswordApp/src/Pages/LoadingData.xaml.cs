/*
 * Shows a loading page with an endlessly spinning image that the back button cannot leave.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingData : ContentPage
    {
		protected override void OnAppearing()
		{
			(BindingContext as LoadingData)?.OnAppearing();
		}
		
		public LoadingData()
        {
            InitializeComponent();

			Device.BeginInvokeOnMainThread(()=>{
				// Rotates from -360 to 1 degrees over 2000 ms in 16 ms steps; the finish callback
				// resets to -360 and the repeat callback returns true, so it loops.
				new Animation(v => LoadingImg.Rotation = v, -360, 1).Commit(this, "RotateLoop", 16, 2000, null, (v, c) => LoadingImg.Rotation = -360, () => true);
			});	
		}

		protected override void OnDisappearing()
        {
            base.OnDisappearing();
			(BindingContext as LoadingData)?.OnDisappearing();
        }

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back press.
			return true;
		}
	}
}
