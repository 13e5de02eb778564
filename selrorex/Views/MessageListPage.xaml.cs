/*
 * Displays a message list whose view model comes from the app's service provider and is reloaded
 * every time the page appears.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using selrorex.Services;
using selrorex.ViewModels;


namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageListPage : ContentPage
    {
        public MessageListPage()
        {
            InitializeComponent();
            // GetService returns null when the view model isn't registered, which the null check
            // in OnAppearing handles.
            BindingContext = Startup.ServiceProvider.GetService<MessageListViewModel>();
        }

        

        protected override async  void OnAppearing()
        {
            base.OnAppearing();

            //Przeladowanie modelu
            if (this.BindingContext != null) { 
                // Runs on each appearance, so returning to this page reloads the list.
                await (this.BindingContext as MessageListViewModel).Refresh();
            }

            Log.Debug("Magazyn");
        }


    }
}
