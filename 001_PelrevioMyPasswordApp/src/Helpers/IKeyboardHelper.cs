/*
 * Declares a single operation that hides the on-screen keyboard.
 */
namespace Pelrevio.MyPasswordApp.Helpers
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
