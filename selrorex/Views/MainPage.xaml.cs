/*
 * Code-behind that binds the page to the MainViewModel resolved from the service provider.
 */
using selrorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<MainViewModel>();
        }
    }
}
