/*
 * A vault page that reuses the shared vault base and reports itself as a company vault, never a
 * personal one.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pelrevio.MyPasswordApp.Helpers;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyVault : VaultBase
    {
        public override bool IsPersonalVault => false;
        public override bool IsCompanyVault => true;
        public CompanyVault()
        {
            // Loads the page's compiled XAML layout, which its controls need before use.
            InitializeComponent();
        }
    }
}
