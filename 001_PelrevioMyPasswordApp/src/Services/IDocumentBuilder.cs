/*
 * Builds Xamarin.Forms StackLayouts from a DocumentAttribute, one for the add/edit view and one
 * for the detail view.
 */
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Services
{
    public interface IDocumentBuilder
    {
        StackLayout GetAddEditLayout(DocumentAttribute documentAttribute);
        StackLayout GetDetailLayout(DocumentAttribute documentAttribute);
    }
}
