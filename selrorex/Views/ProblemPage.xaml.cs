/*
 * Page that takes its ProblemViewModel from the app's service provider when built, and awaits the
 * model's Init each time the page appears.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using selrorex.ViewModels;
using Serilog;
using Xamarin.Forms;

namespace selrorex.Views
{
    public partial class ProblemPage : ContentPage
    {
        public ProblemPage()
        {
            InitializeComponent();
            // GetService returns null when the model isn't registered, which is why OnAppearing
            // checks for null.
            BindingContext = Startup.ServiceProvider.GetService<ProblemViewModel>();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Log.Debug("Zgłoś problem");
            if (this.BindingContext is not null)
            {
                await (this.BindingContext as ProblemViewModel).Init();
            }
        }
    }
}
