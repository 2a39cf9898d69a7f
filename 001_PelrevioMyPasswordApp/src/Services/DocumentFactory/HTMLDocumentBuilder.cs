/*
 * Shows a document attribute's value as a web page by wrapping its text in an html body and
 * loading it into a WebView inside a stretching layout.
 */
using System;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Services.DocumentFactory
{
    public class HTMLDocumentBuilder : IDocumentBuilder
    {
        public Xamarin.Forms.StackLayout GetAddEditLayout(Models.DocumentAttribute documentAttribute)
        {
            throw new NotImplementedException();
        }

        public Xamarin.Forms.StackLayout GetDetailLayout(Models.DocumentAttribute documentAttribute)
        {
            var returnLayout = new StackLayout();

            returnLayout.VerticalOptions = LayoutOptions.FillAndExpand;

            // The text goes into the body as-is, with no encoding, so any tags it holds are
            // rendered as markup.
            HtmlWebViewSource content = new HtmlWebViewSource{
                Html = $"<html><body>{documentAttribute.Value.Text}</body></html> "
            };

            var page = new WebView {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = content
            };
            returnLayout.Children.Add(page);
            return returnLayout;
        }
    }
}
