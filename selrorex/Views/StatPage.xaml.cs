/*
 * Binds the page to a StatViewModel taken from the app's service provider, and each time the page
 * appears, awaits that model's Refresh before writing a debug log entry.
 */
using Microsoft.Extensions.DependencyInjection;
using selrorex.ViewModels;
using Serilog;
using System;
using Xamarin.Forms;

namespace selrorex.Views
{
    public partial class StatPage : ContentPage
    {
        public StatPage()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<StatViewModel>();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // GetService returns null when no StatViewModel is registered, so the refresh is then
            // skipped.
            if (BindingContext != null)
                await (BindingContext as StatViewModel).Refresh();
            Log.Debug("Statystyka");
        }
    }
}
