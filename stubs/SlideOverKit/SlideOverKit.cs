// Stand-in for the SlideOverKit library (not served by any registry), written from the app's
// callers: a page that can slide a menu view over its content. Showing the menu puts its view on
// the page, over the content; hiding takes it off.
using Xamarin.Forms;

namespace SlideOverKit
{
    public enum MenuOrientation
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }

    public class SlideMenuView : ContentView
    {
        public bool IsShown { get; internal set; }

        public bool IsFullScreen { get; set; }

        public MenuOrientation MenuOrientations { get; set; }

        public Color BackgroundViewColor { get; set; }
    }

    public class MenuContainerPage : ContentPage
    {
        View pageContent;

        public SlideMenuView SlideMenu { get; set; }

        public void ShowMenu()
        {
            if (SlideMenu == null || SlideMenu.IsShown)
                return;
            pageContent = Content;
            Content = new Grid { Children = { pageContent, SlideMenu } };
            SlideMenu.IsShown = true;
        }

        public void HideMenu()
        {
            if (SlideMenu == null || !SlideMenu.IsShown)
                return;
            ((Grid)Content).Children.Clear();
            Content = pageContent;
            SlideMenu.IsShown = false;
        }
    }
}
