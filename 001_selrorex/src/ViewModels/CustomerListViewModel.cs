using Xamarin.Forms;

namespace selrorex.ViewModels
{
    public class CustomerListViewModel : BaseViewModel
    {
        public Command returnCustomer { get; }

        public CustomerListViewModel()
        {

        }
        async void returnCustomer_Tap(object obj)
        {
            // Relative route, so the page is pushed onto the current Shell stack.
            var navItem = "AddPicturePage";

            await Shell.Current.GoToAsync(navItem);
        }
    }
}
