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

        List<Customer> _customers;
        public List<Customer> Customers
        {
            get { return _customers; }
            set { SetProperty(ref _customers, value); }
        }

        public CustomerListViewModel(ICustomerDatabase customerDatabase)
        {
            returnCustomer = new Command(returnCustomer_Tap);
            _ = Load(customerDatabase);
        }

        async Task Load(ICustomerDatabase customerDatabase)
        {
            Customers = await customerDatabase.GetItemsAsync();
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
