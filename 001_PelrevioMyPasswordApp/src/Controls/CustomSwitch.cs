using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Controls
{
	/// <summary>
	/// A switch with its own thumb colour and track colours for on and off.
	/// </summary>
	public class CustomSwitch : Switch
	{
		public static readonly BindableProperty SwitchThumbColorProperty =
			BindableProperty.Create(nameof(SwitchThumbColor), typeof(Color), typeof(CustomSwitch), Color.White);

		public static readonly BindableProperty SwitchOnColorProperty =
			BindableProperty.Create(nameof(SwitchOnColor), typeof(Color), typeof(CustomSwitch), Color.Default);

		public static readonly BindableProperty SwitchOffColorProperty =
			BindableProperty.Create(nameof(SwitchOffColor), typeof(Color), typeof(CustomSwitch), Color.Default);

		public Color SwitchThumbColor
		{
			get => (Color)GetValue(SwitchThumbColorProperty);
			set => SetValue(SwitchThumbColorProperty, value);
		}

		public Color SwitchOnColor
		{
			get => (Color)GetValue(SwitchOnColorProperty);
			set => SetValue(SwitchOnColorProperty, value);
		}

		public Color SwitchOffColor
		{
			get => (Color)GetValue(SwitchOffColorProperty);
			set => SetValue(SwitchOffColorProperty, value);
		}
	}

	/// <summary>
	/// The search bar of the autofill picker.
	/// </summary>
	public class AutofillSearchBar : SearchBar
	{
	}
}
