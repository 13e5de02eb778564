/*
 * Xamarin.Forms page that takes its view model from the app's service provider and, on each
 * appearance, awaits that view model's Load before writing a debug log entry.
 */
using System;

using Microsoft.Extensions.DependencyInjection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using selrorex.ViewModels;
using Serilog;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddElementPage : ContentPage
    {
        public AddElementPage()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<AddElementViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // GetService returns null when no AddElementViewModel is registered, so Load is
            // skipped in that case.
            if(BindingContext != null)
              await (BindingContext as AddElementViewModel).Load();
            
            Log.Debug("Dodawanie Elementu");
        }
	}
}
