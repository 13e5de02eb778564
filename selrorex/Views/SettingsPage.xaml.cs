/*
 * Settings page code-behind that gets its view model from the service provider and reinitialises
 * it each time the page appears.
 */
using selrorex.ViewModels;

namespace selrorex.Views
{
    public partial class SettingsPage 
    {
        public SettingsPage()
        {
            InitializeComponent();

            BindingContext = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<SettingsViewModel>(Startup.ServiceProvider);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // GetService yields null for an unregistered view model, so Init is skipped in that
            // case.
            if (BindingContext != null)
            {
                (BindingContext as SettingsViewModel).Init();
            }

            Serilog.Log.Debug("Ustawienia");
        }

    }
}
