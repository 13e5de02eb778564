/*
 * Resolves the page's view model from the app's service provider at construction, then awaits its
 * refresh each time the page appears and writes a debug log entry.
 */
using selrorex.ViewModels;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QueryPage : ContentPage
    {
        public QueryPage()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<QueryViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // When no view model was resolved, the refresh is skipped but the log entry is still
            // written.
            if(BindingContext != null)
                await (BindingContext as QueryViewModel).Refresh();

            Log.Debug("Ankieta");
        }
    }
}
