/*
 * Prepares and saves a new element entry for a commission object whose ID arrives as a Shell query
 * parameter. Load must run before AddElement. Load builds the blank entry, copies the commission
 * ID from the stored object and fills the element list from the database. AddElement checks the
 * selection and quantity, asks for confirmation, copies the chosen element onto the entry and
 * saves it, going back only when the save returns a positive result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selrorex.Models;
using selrorex.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace selrorex.ViewModels
{
    [QueryProperty(nameof(ObjectID), nameof(ObjectID))]
    public partial class AddElementViewModel : BaseViewModelGen
    {
        private readonly IElementDatabase _elementDatabase;
        private readonly IDataCommissionObject _commissionObjectDatabase;
        
        [ObservableProperty]
        private ObservableCollection<Elements> _elementItems;

        [ObservableProperty]
        private Elements? _selectedElementName;

        [ObservableProperty]
        private ObjectElement _element;

        [ObservableProperty]
        private int _qtyRequest;

        /// <summary>
        /// Shell fills this from the query string before Load runs, and Load passes it unchecked to
        /// both database lookups.
        /// </summary>
        public string? ObjectID { get; set; }

        public AddElementViewModel(IElementDatabase elementDatabase, IDataCommissionObject commissionObjectDatabase)
        {
            _elementDatabase = elementDatabase;
            _commissionObjectDatabase = commissionObjectDatabase;
        }

        public async Task Load()
        {

            Element = new ObjectElement();
            Element.NewElement = true;
            Element.CommissionObjectID = ObjectID;
            Element.QTY = 0;

            var commissionObject = await _commissionObjectDatabase.GetItemAsync(ObjectID);
            // If no commission object is found, CommissionId keeps whatever a new ObjectElement
            // holds, and that value goes into the unique-name query.
            if (commissionObject != null) Element.CommissionId = commissionObject.CommissionId;

            var unique = await _elementDatabase.GetUniqueElementName(ObjectID, Element.CommissionId);
            ElementItems = new(unique);
            // Clearing the selection and quantity on every load stops a previous visit's choice
            // from carrying over.
            SelectedElementName = null;
            QtyRequest = 0;
        }

        [RelayCommand]
        async Task AddElement() 
        {
            // With no element chosen, the user is offered to leave the page without saving rather
            // than being asked to pick one.
            if (SelectedElementName == null)
            {
                if (await Application.Current.MainPage.DisplayAlert("Dodawanie","Nie wybrano elementu." + Environment.NewLine + "Chcesz przejść do montażu?","Tak","Nie"))
                {
                    await Shell.Current.GoToAsync("..");
                }
            }
            else
            {
                // Zero or negative quantities are refused before the confirmation dialog is shown.
                if (QtyRequest<1)
                {
                    await Application.Current.MainPage.DisplayAlert("Dodawanie", "Nie dodano ilości elementu.", "OK");
                    return;
                }

                if (await Application.Current.MainPage.DisplayAlert("Dodawanie", "Chcesz dodać element" + Environment.NewLine + SelectedElementName.ElementName + "?" , "Tak", "Nie"))
                {
                    Element.ElementID = SelectedElementName.ElementID;
                    Element.ElementName = SelectedElementName.ElementName;
                    Element.QTY = QtyRequest;
                    Element.CommissionObjectElementID = 0;

                    // A save result of zero or less leaves the page open with no message.
                    if (await _elementDatabase.SaveAsync(Element)>0) await Shell.Current.GoToAsync("..");
                }
            }
        }

    }
}
