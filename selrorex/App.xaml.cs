using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Initializer;

namespace selrorex
{
    public partial class App : Application
    {
        /// <summary>
        /// The platform head passes its own services (IImageResize); they are registered before
        /// the shared ones.
        /// </summary>
        public App(Action<IServiceCollection> addPlatformServices = null)
        {
            InitializeComponent();
            new XCTInitCaller().CallInit();

            // Run off the UI thread, so awaits inside Init never wait for the blocked UI loop.
            Task.Run(() => Startup.Init(addPlatformServices)).GetAwaiter().GetResult();
            // The main menu's count listens from the start: the check at login can end before the
            // menu is first shown, and a NewMessageMessage sent to nobody is lost.
            GetService<ViewModels.MainViewModel>();

            MainPage = new AppShell();
        }

        public static T GetService<T>() => Startup.ServiceProvider.GetService<T>();
    }
}
