/*
 * Drives the assembly screen for one object. Shell passes ObjectID in the route query, and Refresh
 * loads that object's elements and the reasons of its commission. Commands then change mounted
 * quantities, delete elements or confirm mounting. Elements are held as ObjectElementDisplay rows
 * and mapped back to ObjectElement with AutoMapper whenever they are written, and saveElements
 * writes the whole collection at once. AddElement, GoBack and Confirm all save before navigating,
 * so in-memory edits reach the database before the page changes.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Xamarin.Forms;
using selrorex.Models;
using selrorex.Services;

namespace selrorex.ViewModels
{
  [QueryProperty(nameof(ObjectID), nameof(ObjectID))]
    public partial class AssemblyViewModel : BaseViewModelGen
    {
        /// <summary>
        /// Built in the constructor and maps in both directions, so edited display rows can be
        /// written back as database rows.
        /// </summary>
        private IMapper _mapper;

        [ObservableProperty]
        ObservableCollection<ObjectElementDisplay> elements;

        [ObservableProperty]
        ObjectElementDisplay selectedElement;
        /// <summary>
        /// Filled by Shell from the ObjectID query parameter named in the QueryProperty attribute.
        /// Refresh and AddElement read it, so it must be set before Refresh runs.
        /// </summary>
        public string ObjectID { get; set; }
        private readonly IElementDatabase _elementDB;
        private readonly IDataCommission _commissionDB;
        private readonly IDataCommissionObject _objectDB;

        [ObservableProperty]
        ObservableCollection<CommissionReason> reasonList;

        [ObservableProperty]
        CommissionReason selectedReason;

        [ObservableProperty]
        bool commonReasonEnabled;

        public AssemblyViewModel(IElementDatabase elementDatabase, IDataCommission dataCommission, IDataCommissionObject dataCommissionObject)
        {
            _mapper = ConfigureAutomapper();
            _elementDB = elementDatabase;
            _commissionDB = dataCommission;
            _objectDB = dataCommissionObject;
        }

        private IMapper ConfigureAutomapper()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<ObjectElement, ObjectElementDisplay>();
                cfg.CreateMap<ObjectElementDisplay, ObjectElement>();
            });
            return config.CreateMapper();
        }


        /// <summary>
        /// Changes only the in-memory quantity. Nothing is written until a later save, for example
        /// when the user leaves the page.
        /// </summary>
        [RelayCommand]
        void ElementDoneMinus(ObjectElementDisplay element)
        {
            element.QtyMounted -= 1;
        }


        [RelayCommand]
        void ElementDonePlus(ObjectElementDisplay element)
        {
            element.QtyMounted += 1;
        }

        [RelayCommand]
        async Task ElementDelete(ObjectElementDisplay element)
        {
            var result = await Application.Current.MainPage.DisplayAlert("Montaż",
               "Chcesz usunąć element" + Environment.NewLine + element.ElementName + "?",
                "Tak", "Nie");
            // If the user declines, the method returns before the element is removed or deleted.
            if (!result) return;
            // The element leaves the list before the remaining list is saved, so saveElements does
            // not write the deleted row back after DeleteItem.
            this.Elements.Remove(element);
            var elementDelete = _mapper.Map<ObjectElement>(element);
            await _elementDB.DeleteItem(elementDelete);
            await saveElements();
        }


        [RelayCommand]
        public async Task Refresh()
        {
            try
            {
                Serilog.Log.Debug("[AssemblyVM.Refresh] ObjectID = {ObjectID}", ObjectID);
                var obj = await _objectDB.GetItemAsync(ObjectID);
                // When no object is found, ReasonList keeps its previous value, which may be null.
                // The lookup below then leaves ReasonSelected null.
                if (obj != null)
                {
                    var reasons = await _commissionDB.GetReasons(obj.CommissionId);
                    ReasonList = new ObservableCollection<CommissionReason>(reasons);
                }

                var list = await _elementDB.GetItemsAsync(ObjectID);
                var listDisplay = _mapper.Map<List<ObjectElementDisplay>>(list);
                Elements = new ObservableCollection<ObjectElementDisplay>(listDisplay);

                // All elements share one reason collection. Each element gets the first reason
                // whose ReasonID equals its own, or null when none matches; an element with
                // ReasonID "2" gets the first reason with ReasonID "2".
                foreach (var item in Elements)
                {
                    item.ReasonItems = ReasonList;
                    item.ReasonSelected = ReasonList?.Where(r => r.ReasonID == item.ReasonID).FirstOrDefault();
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged and the user sees no message. Elements keeps whatever was
                // assigned before the failure.
                Serilog.Log.Error(ex, "Assembly.Refresh");
            }
            finally
            {
                // Runs after both success and failure, so the refresh indicator is always cleared.
                // IsRefreshing is generated in BaseViewModelGen.
                IsRefreshing = false;
            }
        }

        [RelayCommand]
        async Task AddElement()
        {
            // Saved first, so current edits are not lost when the Refresh below reloads from the
            // database.
            await saveElements();
            await Shell.Current.GoToAsync($"AddElementPage?ObjectID={ObjectID}"); ;
            // Runs once the GoToAsync task has completed and reloads the elements from the
            // database.
            await Refresh();
        }
        [RelayCommand]
        async Task GoBack()
        {
            await saveElements();
            await Shell.Current.GoToAsync("..", true);
        }


        [RelayCommand]
        async Task Confirm()
        {
            // Validation adds one line for each element whose reason is required (ReasonVisible)
            // but empty, so the alert lists every missing reason at once. If any line is added,
            // nothing is marked or saved.
            var errorInfo = string.Empty;
            //walidacja powodów
            foreach (var item in Elements)
                if (item.ReasonVisible)
                    if (string.IsNullOrEmpty(item.ReasonID))
                        errorInfo += "Brak powodu " + item.ElementName + "\r\n";

            if (!string.IsNullOrEmpty(errorInfo))
            {
                await Application.Current.MainPage.DisplayAlert("Montaż", errorInfo, "OK");
                return;
            }

            try
            {
                foreach (var item in Elements)
                {
                    // Every element is marked mounted with the current local time, including
                    // elements whose quantity never changed.
                    item.IsMounted = true;
                    item.MountedDate = DateTime.Now;
                }
                await saveElements();
                // The page returns with MountedDone=true only after the elements were saved.
                await Shell.Current.GoToAsync("..?MountedDone=true");
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Assembly.Confirm");
                // When saving fails, the page stays open and the user is told.
                await Application.Current.MainPage.DisplayAlert("Montaż", "Błąd zapisu elementów", "OK");
            }

        }

        private async Task saveElements()
        {
            // Maps the whole Elements collection and passes it to SaveAsync in a single call.
            var list = _mapper.Map<List<ObjectElement>>(Elements);
            await _elementDB.SaveAsync(list);
        }
    }
}
