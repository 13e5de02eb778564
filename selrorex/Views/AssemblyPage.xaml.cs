/*
 * Code-behind that takes its AssemblyViewModel from the service provider and awaits the view
 * model's Refresh every time the page appears. If the provider gave null, nothing is refreshed.
 */
using selrorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssemblyPage : ContentPage
    {
        public AssemblyPage()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<AssemblyViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext != null)
            {
                await (BindingContext as AssemblyViewModel).Refresh();
            }
        }
    }
}
