using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp
{
	/// <summary>
	/// An entry drawn with a coloured border.
	/// </summary>
	public class MyEntry : Entry
	{
		public static readonly BindableProperty BorderColorProperty =
			BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(MyEntry), default(Color));

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}
	}

	/// <summary>
	/// A bordered entry that can be appended to the control beside it.
	/// </summary>
	public class PasswordEntry : MyEntry
	{
		public static readonly BindableProperty IsAppendedProperty =
			BindableProperty.Create(nameof(IsAppended), typeof(bool), typeof(PasswordEntry), false);

		public bool IsAppended
		{
			get => (bool)GetValue(IsAppendedProperty);
			set => SetValue(IsAppendedProperty, value);
		}
	}

	/// <summary>
	/// The editor used on the credential form.
	/// </summary>
	public class PasswordEditor : Editor
	{
	}

	/// <summary>
	/// The search bar of the vault pages.
	/// </summary>
	public class MySearchBar : SearchBar
	{
	}
}
