using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp
{
	/// <summary>
	/// A picker drawn with a coloured border and an image beside its text.
	/// </summary>
	public class MyPicker : Picker
	{
		public static readonly BindableProperty BorderColorProperty =
			BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(MyPicker), default(Color));

		public static readonly BindableProperty ImageProperty =
			BindableProperty.Create(nameof(Image), typeof(string), typeof(MyPicker), null);

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}

		public string Image
		{
			get => (string)GetValue(ImageProperty);
			set => SetValue(ImageProperty, value);
		}
	}

	/// <summary>
	/// The picker used on the credential and folder forms.
	/// </summary>
	public class PasswordPicker : MyPicker
	{
	}
}
