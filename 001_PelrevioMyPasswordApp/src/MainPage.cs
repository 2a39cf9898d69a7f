using Pelrevio.MyPasswordApp.Pages;
using Pelrevio.MyPasswordApp.Services;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp
{
    /// <summary>
    /// The vault: My Vault, Company Vault and Clients, each in its own navigation stack. Creating it
    /// starts loading the data, which the vault pages pick up through DataStore.OnClientsLoaded.
    /// </summary>
    public class MainPage : TabbedPage
    {
        public MainPage()
        {
            Children.Add(new NavigationPage(new MyVault()) { Title = "My Vault" });
            Children.Add(new NavigationPage(new CompanyVault()) { Title = "Company Vault" });
            Children.Add(new NavigationPage(new ClientVault()) { Title = "Clients" });
            // Settings opens from the overflow menu of each tab, on that tab's stack.
            foreach (NavigationPage tab in Children)
                tab.RootPage.ToolbarItems.Add(new ToolbarItem { Text = "Settings", Order = ToolbarItemOrder.Secondary, Command = new Command(() => tab.PushAsync(new Settings())) });

            DataStore.InitializeData();
        }
    }
}
