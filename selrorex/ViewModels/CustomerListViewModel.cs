using System.Collections.Generic;
using System.Threading.Tasks;
using selrorex.Models;
using selrorex.Services;
using Xamarin.Forms;

namespace selrorex.ViewModels
{
    public class CustomerListViewModel : BaseViewModel
    {
        public Command returnCustomer { get; }

        List<Customer> _listView;
        public List<Customer> listView
        {
            get { return _listView; }
            set { SetProperty(ref _listView, value); }
        }

        public CustomerListViewModel(ICustomerDatabase customerDatabase)
        {
            returnCustomer = new Command(returnCustomer_Tap);
            _ = Load(customerDatabase);
        }

        async Task Load(ICustomerDatabase customerDatabase)
        {
            listView = await customerDatabase.GetItemsAsync();
        }
        async void returnCustomer_Tap(object obj)
        {
            // Relative route, so the page is pushed onto the current Shell stack. ObjectID=00 starts
            // the page over, as the menu does, with the tapped customer chosen.
            var navItem = $"AddPicturePage?ObjectID=00&CustomerID={(obj as Customer)?.CustomerID}";

            await Shell.Current.GoToAsync(navItem);
        }
    }
}
