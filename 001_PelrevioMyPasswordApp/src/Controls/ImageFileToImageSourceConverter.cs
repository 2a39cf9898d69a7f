/*
 * Turns any bound value into the app's logo image and ignores the input: the bundled launcher icon
 * when no logo is selected, otherwise the stored Logo's bytes read from the Realm database.
 */
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Controls
{
	public class ImageFileToImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            // A LogoId of -1 selects the bundled file instead of a database lookup.
            if(AppSettings.LogoId == -1)
            {
                return ImageSource.FromFile("ic_launcher.png");
            }
            else
            {
                var logo = RealmDBFactory.GetInstance().All<Logo>().Where(x => x.Id == AppSettings.LogoId).FirstOrDefault();
                // The byte array is read once here, so the stream factory can run again without
                // querying the database.
                var logoBytes = logo.LogoByteArray;
                // Every call of the factory gets a new stream over the logo's bytes.
                return ImageSource.FromStream(() => { return new MemoryStream(logoBytes);});
            }
        }

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only source-to-target binding is supported, and converting back throws.
			throw new NotImplementedException();
		}
	}
}
