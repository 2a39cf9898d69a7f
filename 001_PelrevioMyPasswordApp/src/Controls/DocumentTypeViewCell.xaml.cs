/*
 * A list cell that, each time it appears, picks the icon font from its bound template type and
 * puts a fixed glyph on its action label.
 */
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTypeViewCell : ViewCell
    {
        const string ActionIcon = "\uf054";
        public DocumentTypeViewCell()
        {
            InitializeComponent();
            
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Id 2 gets the brands font and any other Id the regular one; a null or
            // non-TemplateType BindingContext throws here.
            if(((TemplateType)BindingContext).Id == 2L)
                    TemplateIcon.FontFamily = ((Label)App.Current.Resources["FontAwesomeBrands"]).FontFamily;
            else
                    TemplateIcon.FontFamily = ((Label)App.Current.Resources["FontAwesomeRegular"]).FontFamily;

            ImgAction.Text = ActionIcon;
        }
	}
}
