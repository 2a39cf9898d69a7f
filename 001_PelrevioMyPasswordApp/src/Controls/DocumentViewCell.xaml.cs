/*
 * Sets the font family of a list cell's template icon each time the cell appears, choosing it from
 * the bound DocumentFolderView and reading it from Label resources in the application dictionary.
 */
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentViewCell : ViewCell
    {
        public DocumentViewCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast expects the binding context to be a DocumentFolderView and throws
            // InvalidCastException for any other type.
            var documentFolderView = (DocumentFolderView)this.BindingContext;

            if (documentFolderView.IsFolder)
            {
                TemplateIcon.FontFamily = ((Label)(Application.Current.Resources["FontAwesomeRegular"])).FontFamily;
            }
            else
            {
                // Only documents with template type id 2 get the brands font; folders and all
                // other documents get the regular font.
                if (documentFolderView.DocumentItem.TemplateTypeId == 2)
                {
                    TemplateIcon.FontFamily = ((Label)(Application.Current.Resources["FontAwesomeBrands"])).FontFamily;
                }
                else
                {
                    TemplateIcon.FontFamily = ((Label)(Application.Current.Resources["FontAwesomeRegular"])).FontFamily;
                }
            }
        }
    }
}
