using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Pages
{
    /// <summary>
    /// The navigation stack of an autofill session, holding the autofill picker.
    /// </summary>
    public class AutofillNavigationPage : NavigationPage
    {
        public AutofillNavigationPage(Page root) : base(root)
        {
        }
    }
}
