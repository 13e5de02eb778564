/*
 * Builds a Xamarin.Forms page that takes its view model from the app's service provider and
 * accepts a CustomerID passed as a Shell navigation query parameter.
 */
using Microsoft.Extensions.DependencyInjection;
using selrorex.Services;
using selrorex.ViewModels;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [QueryProperty(nameof(CustomerID), nameof(CustomerID))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerListPage : ContentPage
    {
        public CustomerListPage()
        {
            InitializeComponent();

            // GetService returns null when no CustomerListViewModel is registered, so the page
            // would then have no binding context.
            BindingContext = Startup.ServiceProvider.GetService<CustomerListViewModel>();                    
        }

        /// <summary>
        /// Shell assigns this from the query parameter named CustomerID, which happens after the
        /// constructor has run.
        /// </summary>
        public string CustomerID { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Log.Debug($"Klient");

        }
    }
}
