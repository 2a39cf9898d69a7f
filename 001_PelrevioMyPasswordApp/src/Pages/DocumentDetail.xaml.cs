/*
 * Builds a detail page for one document. The page's content is built from the XAML first, then
 * filled with attribute rows fetched from DataStore by the document's id and type. Each attribute
 * value is JSON that is read into a DocumentAttribute. DocumentBuilderFactory then picks a builder
 * by the attribute value's type, and the layout it returns is appended to DetailContent.
 */
using System;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SlideOverKit;
using Plugin.Clipboard;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentDetail : ContentPage
    {
        APIDocument DocumentItem;

        public DocumentDetail(APIDocument documentItem)
        {
            DocumentItem = documentItem;
            // DetailContent is used by InitializePage, so the XAML must be loaded before it.
            InitializeComponent();
            InitializePage();

            Title = DocumentItem.Label;
        }

        private void InitializePage()
        {
            var attributes = DataStore.GetDocumentAttributes(DocumentItem.Id, DocumentItem.Type);

            if (attributes == null)
            {
                return;
            }

            foreach (var keyValuePair in attributes)
            {
                // For types other than "article", DetailContent is wrapped in a new ScrollView and
                // made the page content; this runs for every attribute.
                if (DocumentItem.Type != "article")
                {
                    var scrollView = new ScrollView();
                    scrollView.Content = DetailContent;
                    Content = scrollView;
                }

                // A failure here skips only that attribute, and the rest still render.
                try
                {
                    // Name, tags, empty keys and null values get no row.
                    if (keyValuePair.Key == "name" || keyValuePair.Key == "" || keyValuePair.Key == "tags" || keyValuePair.Value == null)
                    {
                        continue;
                    }

                    var attribute = (DocumentAttribute)JsonConvert.DeserializeObject(keyValuePair.Value.ToString(), typeof(DocumentAttribute));
                    var stackLayout = DocumentBuilderFactory.GetDocumentBuilder(attribute.Value.Type).GetDetailLayout(attribute);
                    DetailContent.Children.Add(stackLayout);

                }
                catch (Exception)
                {
                }

            }
        }
    }
}
