/*
 * Store page whose view model comes from the app's service provider and is refreshed each time the
 * page appears.
 */
using Microsoft.Extensions.DependencyInjection;
using selrorex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StorePage : ContentPage
    {
        public StorePage()
        {
            InitializeComponent();
            // GetService returns null when no StoreViewModel is registered, so OnAppearing checks
            // for null before refreshing.
            BindingContext = Startup.ServiceProvider.GetService<StoreViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext != null)
            {
                await (BindingContext as StoreViewModel).Refresh();
            }
            // Logged only after the awaited refresh finishes.
            Serilog.Log.Debug("Magazyn");
        }
    }
}
