// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: LoadApplication does what
// the renderers would do for the app's pages with no Android views: marks every element as shown
// on the platform, builds the current Shell content's page, sends Appearing, puts alerts on the
// screen (the AlertShown event; the screen answers through SetResult), keeps a carousel's Position
// and CurrentItem together and starts the app.
using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>The app this activity shows, once LoadApplication has run.</summary>
        public Application Application { get; private set; }

        /// <summary>Raised on the main loop for each alert a page shows; answer with args.SetResult.</summary>
        public event Action<AlertArguments> AlertShown;

        protected void LoadApplication(Application application)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, args) => AlertShown?.Invoke(args));
            application.DescendantAdded += (_, e) => EnablePlatform(e.Element);
            application.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowMainPage(application.MainPage);
            };
            ShowMainPage(application.MainPage);
            application.SendStart();
        }

        static void ShowMainPage(Page page)
        {
            if (page == null)
                return;
            EnablePlatform(page);
            foreach (var element in page.Descendants())
                EnablePlatform(element);
            if (page is Shell shell)
            {
                shell.PropertyChanged += OnShellPropertyChanged;
                CreateCurrentContent(shell);
            }
            ((IPageController)page).SendAppearing();
        }

        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            if (element is CarouselView carousel)
                carousel.PropertyChanged += OnCarouselPropertyChanged;
        }

        /// <summary>As the carousel renderer does: a new Position shows its item, a new CurrentItem is scrolled to.</summary>
        static void OnCarouselPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var carousel = (CarouselView)sender;
            if (e.PropertyName != CarouselView.PositionProperty.PropertyName && e.PropertyName != CarouselView.CurrentItemProperty.PropertyName)
                return;
            var items = carousel.ItemsSource?.Cast<object>().ToList();
            if (e.PropertyName == CarouselView.PositionProperty.PropertyName && carousel.Position >= 0 && carousel.Position < items?.Count)
                carousel.SetValueFromRenderer(CarouselView.CurrentItemProperty, items[carousel.Position]);
            else if (e.PropertyName == CarouselView.CurrentItemProperty.PropertyName && items?.IndexOf(carousel.CurrentItem) is int index and >= 0)
                carousel.SetValueFromRenderer(CarouselView.PositionProperty, index);
        }

        static void OnShellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Shell.CurrentItemProperty.PropertyName || e.PropertyName == Shell.CurrentStateProperty.PropertyName)
                CreateCurrentContent((Shell)sender);
        }

        /// <summary>A Shell page is built only when its content is asked for, as the Shell renderer does.</summary>
        static void CreateCurrentContent(Shell shell) =>
            (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
    }
}
