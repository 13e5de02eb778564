/*
 * Code-behind that binds to the LoginViewModel from the service provider and awaits LoginAlready
 * every time the page appears. This is skipped when no view model was resolved.
 */
using selrorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<LoginViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext != null)
            {
                await (BindingContext as LoginViewModel).LoginAlready();
            }
        }
    }
}
