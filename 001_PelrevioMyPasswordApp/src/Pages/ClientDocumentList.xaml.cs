/*
 * Lists a data store's template types for one client and, on a tap, pushes a credentials page or a
 * document list for that client.
 */
using Pelrevio.MyPasswordApp.Controls;
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pelrevio.MyPasswordApp.Helpers;
using Newtonsoft.Json;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientDocumentList : ContentPage
    {
        long ClientId;

        ClientHelper ClientHelper;

        public ClientDocumentList(long clientId)
        {
            ClientId = clientId;

            InitializeComponent();

            // Bindings in the XAML resolve against the page itself.
            BindingContext = this;

            ClientHelper = new ClientHelper(clientId);

            Title = ClientHelper.Name;

            InitializePage();
        }

        void InitializePage()
        {
            DocumentView.ItemsSource = Services.DataStore.GetTemplateTypes();
        }

        void DocumentView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var type = (TemplateType)e.Item;

            // A type with Id 70 opens the Credentials page, and every other type opens the
            // Documents page for that type.
            if (type.Id == 70)
            {
                var credentialList = new Credentials(ClientId);
                // PushAsync is not awaited, so the handler goes on to clear the selection without
                // waiting for navigation to finish.
                Navigation.PushAsync(credentialList);
            }
            else
            {
                var list = new Documents(type, ClientId, null);
                Navigation.PushAsync(list);
            }

            ((ListView)sender).SelectedItem = null;
        }
    }
}
