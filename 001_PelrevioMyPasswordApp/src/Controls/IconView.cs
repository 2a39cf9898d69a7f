/*
 * Defines a view with two bindable properties, an icon source string and a foreground colour,
 * which XAML can set or bind.
 */
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Controls
{
	public class IconView : View
	{
		public static readonly BindableProperty ForegroundProperty =
			BindableProperty.Create(
				nameof(Foreground),
				typeof(Color),
				typeof(IconView),
				default(Color));

		public Color Foreground
		{
			get => (Color)GetValue(ForegroundProperty);
			set => SetValue(ForegroundProperty, value);
		}

		/// <summary>
		/// Source stays null until it is set or bound.
		/// </summary>
		public static readonly BindableProperty SourceProperty =
			BindableProperty.Create(
				nameof(Source),
				typeof(string),
				typeof(IconView),
				default(string));

		public string Source
		{
			get => (string)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}
	}
}
