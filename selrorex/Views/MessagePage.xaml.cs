/*
 * Shows a message page bound to a MessageViewModel from the app's service provider, and has that
 * view model check its query each time the page appears.
 */
using Microsoft.Extensions.DependencyInjection;
using selrorex.ViewModels;
using Serilog;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage
    {
        public MessagePage()
        {
            InitializeComponent();
            // GetService returns null when no MessageViewModel is registered, which is why
            // OnAppearing checks BindingContext for null.
            BindingContext = Startup.ServiceProvider.GetService<MessageViewModel>();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            Log.Debug("Otwórz wiadomość");

            if (BindingContext != null)
            {
                var vm = BindingContext as MessageViewModel;
                // Runs on every appearance, so navigating back to this page repeats the check.
                await vm.CheckQuery();
            }
        }
    }
}
