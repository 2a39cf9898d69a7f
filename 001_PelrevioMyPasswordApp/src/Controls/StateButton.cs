using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp
{
	/// <summary>
	/// The app's form button; its look comes from the styles in App.xaml.
	/// </summary>
	public class StateButton : Button
	{
	}
}
