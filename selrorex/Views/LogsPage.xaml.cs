/*
 * Code-behind that binds to the LogsViewModel from the service provider. Every appearance awaits
 * Refresh, so the file list and the newest log are reread each time the page is shown.
 */
using selrorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : ContentPage
    {
        public LogsPage()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<LogsViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext != null)
            {
                await (BindingContext as LogsViewModel).Refresh();
            }
        }
    }
}
