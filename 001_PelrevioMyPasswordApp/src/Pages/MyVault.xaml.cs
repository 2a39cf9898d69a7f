/*
 * Vault page that marks itself as personal rather than company, building on VaultBase.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyVault : VaultBase
    {
        public override bool IsPersonalVault => true;
        public override bool IsCompanyVault => false;

        public MyVault()
        {
            // Loads the controls declared in this page's compiled XAML.
            InitializeComponent();
        }
    }
}
