// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), which needs the
// Android SDK: Forms.Init installs Xamarin.Forms' platform services for the device program, and
// FormsAppCompatActivity hosts the app, passing its start, sleep and resume.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Platform.Android.AndroidPlatformServices.Install();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            // As the platform does when the main page is replaced, the pages shown modally go with the old one.
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    while (application.MainPage?.Navigation.ModalStack.Count > 0)
                        application.MainPage.Navigation.PopModalAsync(false);
            };
            application.SendStart();
            MainLooper.Settled -= ShowPages;
            MainLooper.Settled += ShowPages;
        }

        List<Page> shown = new List<Page>();

        /// <summary>
        /// As the renderers do, the pages that leave the screen get Disappearing and those that come
        /// on it get Appearing: the top modal page, or else the main page, and the current page of
        /// each container in it.
        /// </summary>
        void ShowPages()
        {
            foreach (var root in new[] { application.MainPage }.Concat(application.MainPage?.Navigation.ModalStack ?? new Page[0]).Where(p => p != null))
                Render(root);
            var visible = new List<Page>();
            var page = application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;
            while (page != null)
            {
                visible.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            foreach (var gone in shown.Except(visible).Reverse())
                gone.SendDisappearing();
            var previous = shown;
            shown = visible;
            foreach (var appearing in visible.Except(previous))
                appearing.SendAppearing();
        }

        /// <summary>
        /// As the renderers do, every page kept on screen, in a navigation stack or a tab has a
        /// renderer, so it is platform-enabled: alerts and action sheets it asked for show then.
        /// </summary>
        static void Render(Page page)
        {
            page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Render(child);
        }

        /// <summary>
        /// The top modal page, or else the main page, handles back first; an unhandled back closes a
        /// modal page, or else leaves the app as Android does.
        /// </summary>
        public override void OnBackPressed()
        {
            var page = application?.MainPage;
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    page.Navigation.PopModalAsync();
                return;
            }
            if (page == null || !page.SendBackButtonPressed())
                base.OnBackPressed();
        }

        /// <summary>As the renderers do when they detach, the pages on screen get Disappearing.</summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            MainLooper.Settled -= ShowPages;
            foreach (var gone in Enumerable.Reverse(shown))
                gone.SendDisappearing();
            shown.Clear();
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The first resume follows the start; only a resume after a pause wakes the app.
            if (paused)
                application?.SendResume();
            paused = false;
        }
    }
}
