/*
 * Drives an object-search screen and prepares a chosen object for the add-picture page. Search
 * fills SearchResults either from the remote service, after a silent re-login if needed, or from
 * the local database with a case-insensitive substring filter. Choose takes SelectedItem and calls
 * DownloadObject, which makes sure the object, its commission and its customer exist locally,
 * fetching and saving each missing one in that order, and then navigates with the object id.
 * DownloadObject reads SelectedItem, so an item must be selected before it runs. A
 * cleared-database message empties the results and the selection on the main thread.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using selrorex.Services;
using selrorex.Code;
using selrorex.Models;
using Serilog;
using Microsoft.Extensions.DependencyInjection;
using System;
using CommunityToolkit.Mvvm.Messaging;
using selrorex.Messages;

namespace selrorex.ViewModels
{
    public partial class FindObjectViewModel : BaseViewModelGen,IRecipient<ClearedDatabaseMessage>
    {
        /// <summary>
        /// Used only to list objects for local search; DownloadObject resolves its own
        /// IDataCommissionObject from the service provider.
        /// </summary>
        private readonly IDataCommissionObject _db;
        private readonly IServicesClient _servicesClient;
        private readonly IMessageDatabase _messageDB;

        public FindObjectViewModel(IDataCommissionObject objectDataBase, IMessageDatabase messageDB, IServicesClient servicesClient)
        {
            _db = objectDataBase;
            _servicesClient = servicesClient;
            _messageDB = messageDB;
            Title = "Wyszukiwanie obiektów";
            // Subscribes through IRecipient<ClearedDatabaseMessage>; the weak-reference messenger
            // holds the recipient weakly, so the registration alone does not keep this view model
            // alive.
            WeakReferenceMessenger.Default.Register(this);
        }
        [ObservableProperty]
        ObservableCollection<CommissionObjectWithName> searchResults;
        [ObservableProperty]
        CommissionObjectWithName selectedItem;
        /// <summary>
        /// Full unfiltered list from the most recent local search, replaced on each local search.
        /// </summary>
        List<CommissionObjectWithName> source;
        [ObservableProperty]
        string searchText;
        [ObservableProperty]
        string statusInfo;
        /// <summary>
        /// When false, Search goes to the remote service instead of the local database.
        /// </summary>
        [ObservableProperty]
        bool searchLocally;


        /// <summary>
        /// IsBusy is reset in the finally block on every path, including the early returns inside
        /// the remote branch.
        /// </summary>
        [RelayCommand]
        async Task Search(string query)
        {
            IsBusy = true;
            StatusInfo = "Szukam";
            try
            {
                if (!SearchLocally)
                {
                    Log.Debug("Wyszukiwanie zdalne");
                    // A silent re-login is tried when the connection check fails or a login is
                    // already flagged as required. Success is judged afterwards only by
                    // Settings.LoginRequired, which LoginSilent clears on success and sets on
                    // failure.
                    if (!await _servicesClient.CheckConnectionAsync("Search") || Settings.LoginRequired)
                    {
                        Log.Warning("Sync wymaga logowania");
                        await Startup.ServiceProvider.GetService<LoginViewModel>().LoginSilent(Settings.CurrentUser);
                    }
                    if (Settings.LoginRequired)
                    {
                        Log.Warning("{Method} Problem z zalogowaniem się w tle {User}", nameof(Search), Settings.CurrentUser.UserID);
                        await Shell.Current.DisplayAlert("Znajdź obiekt", "Problem z zalogowaniem się w tle", "OK");
                        return;
                    }
                    Log.Debug("Wyszukiwanie rozpoczęte");
                    var response = await _servicesClient.FindObjectsAsync(query);
                    // A null response counts as no matches; the results are replaced with an empty
                    // collection so that earlier results do not stay on screen.
                    if (response == null)
                    {
                        SearchResults = new ObservableCollection<CommissionObjectWithName>();
                        await Shell.Current.DisplayAlert("Znajdź obiekt", "W bazie zdalnej nic nie znaleziono", "OK");
                        return;
                    }
                    SearchResults = new ObservableCollection<CommissionObjectWithName>(response);
                    return;
                }

                Log.Debug("Wyszukiwanie lokalne");
                source = await _db.GetItemsWithNameAsync();
                List<CommissionObjectWithName> sourceFiltered;
                // The query is lowercased once so each comparison below is case-insensitive; a
                // null query throws here and ends in the catch block.
                query = query.ToLowerInvariant();
                // The non-short-circuit | evaluates all three fields, so a null City, Object or
                // StreetWithNo in any record throws and fails the whole search. Example: query
                // "Main" becomes "main" and matches city "Mainz" or street "Main St 5".
                sourceFiltered = source.FindAll(o => o.City.ToLowerInvariant().Contains(query) | o.Object.ToLowerInvariant().Contains(query) | o.StreetWithNo.ToLowerInvariant().Contains(query));
                // Matches are sorted by city, then by street within a city.
                SearchResults = new ObservableCollection<CommissionObjectWithName>(sourceFiltered.OrderBy(x => x.City).ThenBy(x => x.StreetWithNo));
                

            }
            catch (Exception cc)
            {

                Log.Error(cc,"FindObjectVM");
                // Only the error path changes the status text; a successful search leaves "Szukam"
                // in place.
                StatusInfo = "Błąd wyszukiwania";
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        async Task Choose()
        {
            // DownloadObject dereferences SelectedItem, so this guard has to run before it.
            if (SelectedItem == null)
            {
                await Shell.Current.DisplayAlert("Znajdź obiekt", "Nie wybrano obiektu", "OK");
                return;
            }
            IsBusy = true;
            StatusInfo = "Trwa pobieranie danych...";
            try
            {
                
                // Navigation happens only after every required record is stored locally; on
                // failure the page stays and the status names the object id.
                if (!await DownloadObject())
                {
                    StatusInfo = "Nie pobrano obiektu " + SelectedItem.CommissionObjectID;
                    return;
                }
                StatusInfo = "Otwieranie strony Dodaj zdjęcie dla " + SelectedItem.CommissionObjectID;
                await Shell.Current.GoToAsync($"AddPicturePage?ObjectID={SelectedItem.CommissionObjectID}");
            }
            catch (Exception e)
            {
                Log.Error(e, "FindObjectVM.Choose");
            }
            finally
            {
                IsBusy = false;
            }

        }
        /// <summary>
        /// Walks three levels: object, then commission, then customer. Each level is read locally
        /// first and fetched from the service only when missing. The method returns false as soon
        /// as a fetched record is not saved; saveResponse stays 0 when the service returns null,
        /// when the id is null, or when the save reports 0 rows. With a messageId, the message is
        /// afterwards marked Done locally and remotely; errors there are only logged and the result
        /// is still true.
        /// </summary>
        public async Task<bool> DownloadObject(string messageId = "")
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Counts the levels fetched from the service (0 to 3) for the timing log. Example:
            // object local, commission and customer missing gives 2.
            int serviceDownloadCount = 0;
            StatusInfo = "Szukanie obiektu lokalnie";
            var objectDB = Startup.ServiceProvider.GetRequiredService<IDataCommissionObject>();
            var localObject = await objectDB.GetItemAsync(SelectedItem.CommissionObjectID);
            int saveResponse = 0;
            string objectId = SelectedItem.CommissionObjectID;
            if (localObject == null)
            {
                
                StatusInfo = "Pobieranie obiektu " + objectId; 
                localObject = await _servicesClient.GetObjectByIdAsync(objectId);
                // The null-conditional skips the save when the service returned nothing, leaving
                // saveResponse at 0.
                if (localObject?.CommissionObjectID != null) saveResponse =  await objectDB.SaveObjectAsync(localObject);
                if (saveResponse == 0)
                {
                    // Only an object failure shows a toast; commission and customer failures are
                    // only logged.
                    await ShowToast("Błąd pobrania obiektu z bazy zdalnej", 5);
                    Log.Warning("[FindObject.Choose] coś poszło nie tak z zapisem pobranego obiektu");
                    return false;
                }
                serviceDownloadCount += 1;
                StatusInfo = "Pobieranie elementów obiektu " + objectId;
                // Elements and questions are fetched only together with a newly downloaded object;
                // a null list is skipped without failing the download.
                var elements = await _servicesClient.GetElementByIdAsync(objectId);
                if (elements != null)
                {
                    // Each element starts with its mounted quantity equal to its ordered quantity
                    // before being stored.
                    elements.ForEach(e => e.QtyMounted = e.QTY); 
                    await Startup.ServiceProvider.GetRequiredService<IElementDatabase>().AddItemsAsync(elements);
                    Log.Debug($"Zapisano {elements?.Count} pozycji elementów do bazy...");
                }
                StatusInfo = "Pobieranie ankiety obiektu " + objectId;
                var questions = await _servicesClient.GetQuestionByIdAsync(objectId);
                if (questions != null)
                {
                    await Startup.ServiceProvider.GetRequiredService<IQuestionDatabase>().AddItemsAsync(questions);
                    Log.Debug($"Zapisano {questions?.Count} pozycji ankiety do bazy...");
                }


            }
            StatusInfo = "Szukanie zlecenia dla obiektu lokalnie";
            var commissionDB = Startup.ServiceProvider.GetRequiredService<IDataCommission>();
            // Uses the selected item's commission id and falls back to the object's own.
            // localObject is non-null here, because a failed download has already returned.
            var localCommission = await commissionDB.GetItemAsync(SelectedItem.CommissionId ?? localObject.CommissionId);
            if (localCommission == null)
            {
                StatusInfo = "Pobieranie zlecenia dla obiektu " + objectId;
                // Reset so that the object level's successful save cannot hide a failed commission
                // save.
                saveResponse = 0;
                // The remote lookup is passed the object id, not a commission id.
                localCommission = await _servicesClient.GetCommissionByIdAsync(objectId);
                if (localCommission?.CommissionId != null) saveResponse = await commissionDB.AddItemAsync(localCommission);
                if (saveResponse == 0)
                {
                    
                    Log.Warning("[FindObject.Choose] coś poszło nie tak z zapisem pobranego zlecenia");
                    return false;
                }
                serviceDownloadCount += 1;
            }
            StatusInfo = "Szukanie klienta dla obiektu lokalnie";
            var customerDB = Startup.ServiceProvider.GetRequiredService<ICustomerDatabase>();
            // localCommission is non-null here, since a missing, unsaved commission has already
            // returned false.
            var localCustomer = await customerDB.GetItemAsync(localCommission.CustomerId);
            if (localCustomer == null)
            {
                StatusInfo = "Pobieranie klienta dla obiektu " + localCommission.CustomerId;
                // Reset for the same reason as at the commission level.
                saveResponse = 0;
                localCustomer = await _servicesClient.GetCustomerByIdAsync(localCommission.CustomerId);
                if (localCustomer?.CustomerID != null) saveResponse = await customerDB.AddItemAsync(localCustomer);

                if (saveResponse == 0)
                {
                    Log.Warning("[FindObject.Choose] coś poszło nie tak z zapisem pobranego klienta");
                    return false;
                }
                serviceDownloadCount += 1;
            }
            // Runs only when the download was started from a message.
            if (!string.IsNullOrEmpty(messageId))
            {
                Log.Debug("[{Source}] pobrany obiekt {objectID} z wiadomości {messageID}", nameof(DownloadObject), localObject.CommissionObjectID, messageId);
                try
                {
                    var msg = await _messageDB.GetItemAsync(messageId);
                    if (msg != null)
                    {
                        msg.Status = "Done";
                        msg.UPDDATE = DateTime.Now;
                        msg.UPDUSER = Settings.CurrentUser.UserID;
                        // The updated message is stored locally and then its status is posted to
                        // the service; an exception in either is caught below and does not change
                        // the return value.
                        await _messageDB.AddItemAsync(msg);
                        await _servicesClient.PostMessageStatusAsync(msg);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "[{Source}] błąd zmiany statusu wiadomości {messageId}", nameof(DownloadObject), messageId);
                }

            }
            stopwatch.Stop();
            // Logs only when at least one level came from the service.
            if (serviceDownloadCount > 0) Log.Debug("{Source} wykonano poziom {level} w {time} ms", nameof(DownloadObject), serviceDownloadCount, stopwatch.ElapsedMilliseconds);
            return true;
        }

        [RelayCommand]
        async Task SearchTextChanged()
        {
            // Only blank text triggers anything; typing does not start a search.
            if (string.IsNullOrWhiteSpace(SearchText)) clearSearchResult();
        }
        void clearSearchResult()
        {
            SearchResults = new ObservableCollection<CommissionObjectWithName>();
            SelectedItem = null;
        }
        /// <summary>
        /// Called by the messenger, possibly off the UI thread, so the bound properties are cleared
        /// through the main thread.
        /// </summary>
        public void Receive(ClearedDatabaseMessage message)
        {
                Log.Information("[FindObjectViewModel] odebrano wiadomość " + message.Value);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    clearSearchResult();
                });
        }
    }
}
