/*
 * Shows the about page bound to a view model from the app's service provider; its button opens a
 * support web page in the system browser, with the current build number as a query parameter.
 */
using System;
using selrorex.ViewModels;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutProgramPage : ContentPage
    {
        public AboutProgramPage ()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<AboutProgramViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Writes a debug log entry each time the page becomes visible.
            Log.Debug($"O Programie");
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var build = VersionTracking.CurrentBuild.ToString();
            Launcher.OpenAsync(new Uri($"https://support.vendor.example/selrorex?b={build}"));
        }
    }
}
