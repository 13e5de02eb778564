/*
 * Resolves the page's view model from the service container and has it check the connection each
 * time the page appears.
 */
using Serilog;
using selrorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncPage : ContentPage
    {
        public SyncPage()
        {
            InitializeComponent();
            this.BindingContext = Startup.ServiceProvider.GetService<SyncViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Log.Debug($"Synchronizacja");

            // Skips the check when no SyncViewModel was resolved into BindingContext.
            if (this.BindingContext != null)
            {
                await (this.BindingContext as SyncViewModel).CheckConnection();
            }
        }  
    }
}
