/*
 * Code-behind that only binds the page to the FindObjectViewModel resolved from the service
 * provider.
 */
using selrorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindObjectPage : ContentPage
    {
        public FindObjectPage()
        {
            InitializeComponent();
            BindingContext = Startup.ServiceProvider.GetService<FindObjectViewModel>();
        }
    }
}
