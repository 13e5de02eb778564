/*
 * Keeps the phone's local databases in step with the server. getCommissions downloads customers,
 * commissions, objects, store items, the reasons, products and refusals of each commission,
 * elements and survey questions. sendCommission uploads the objects that GetItemsDoneAsync
 * returns, together with their photos, elements and survey results, and sendPhotos uploads
 * leftover photo rows. The commands GetAllCommission, UpdateCommission and SendPhoto check network
 * access first and then call these workers; UpdateCommission runs sendCommission, sendPhotos and
 * getCommissions in that order. Each worker holds IsBusy and IsRefreshing while it runs, logs in
 * silently when the connection check fails or Settings asks for a login, and reports progress
 * through addToLog into the bound DataLog text. ClearDatabase empties the customer, commission,
 * store, object, photo, element and question tables and the stored .jpg files, then announces this
 * through the messenger.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using selrorex.Code;
using selrorex.Messages;
using selrorex.Models.Request;
using selrorex.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace selrorex.ViewModels
{
    public partial class SyncViewModel : BaseViewModelGen
    {
        /// <summary>
        /// The local stores and the remote client come in through the constructor, while the
        /// customer and commission databases are resolved from Startup.ServiceProvider each time
        /// they are needed.
        /// </summary>
        private readonly IStoreDatabase storeDatabase;
        private readonly IServicesClient servicesClient;
        private readonly IElementDatabase elementDatabase;
        private readonly IQuestionDatabase questionDatabase;
        private readonly IDataCommissionObject objectDatabase;
        /// <summary>
        /// Built once in the constructor and shared by every upload. It knows only the four
        /// model-to-request maps set up in ConfigureAutomapper.
        /// </summary>
        private IMapper _mapper;

        /// <summary>
        /// The CommunityToolkit generator turns this field into the DataLog property with change
        /// notification. GetAllCommission, UpdateCommission and SendPhoto clear it before they
        /// start, ClearDatabase clears it only once the user confirms, and addToLog appends to it.
        /// </summary>
        [ObservableProperty]
        private string dataLog;

        /// <summary>
        /// Only stores the dependencies, starts DataLog empty and builds the mapper. No data is
        /// fetched here; all data work waits for a command.
        /// </summary>
        public SyncViewModel(IStoreDatabase storeDatabase, IServicesClient servicesClient, IElementDatabase elementDatabase, IQuestionDatabase questionDatabase, IDataCommissionObject objectDatabase)
        {
            this.DataLog = "";
            this.storeDatabase = storeDatabase;
            this.servicesClient = servicesClient;
            this.elementDatabase = elementDatabase;
            this.questionDatabase = questionDatabase;
            this.objectDatabase = objectDatabase;

            _mapper = this.ConfigureAutomapper();

        }

        /// <summary>
        /// Maps the local models to the request types sent to the server. Through these element
        /// maps AutoMapper can also map a whole list, such as List of ObjectElement to List of
        /// ObjectElementRequest, which sendCommission relies on for elements and survey results. A
        /// pair that is not configured here throws when Map is called.
        /// </summary>
        private IMapper ConfigureAutomapper()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Models.CommissionObject, CommissionObjectRequest>();
                cfg.CreateMap<Models.ObjectElement, ObjectElementRequest>();
                cfg.CreateMap<Models.QuestionResult, QuestionRequest>();
                cfg.CreateMap<Models.PhotoCollection, PhotoRequest>();
            }
          );
            return config.CreateMapper();
        }


        /// <summary>
        /// The RelayCommand attribute generates GetAllCommissionCommand for the view. The command
        /// downloads everything and replaces local data once the overwrite check has passed.
        /// </summary>
        [RelayCommand]
        async Task GetAllCommission()
        {
            this.DataLog = "";

            Log.Debug("Wybrano Pobierz zlecenia");

            // Only NetworkAccess.Internet counts as online. None, Local or ConstrainedInternet
            // stop the command with an alert before any data is touched.
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Shell.Current.DisplayAlert("Uwaga!", "Brak połączenia z internetem", "OK");
                Log.Warning("[GetAllCommission] Brak połączenia z internetem");
                return;
            }

            //need confirm
            var doneObjects = await this.objectDatabase.GetItemsDoneAsync();
            // Objects that GetItemsDoneAsync still returns would be wiped by the download, so
            // their presence triggers the confirmation. When there are none, the download starts
            // without asking.
            if (doneObjects.Count > 0)
            {
                Log.Warning($"[{nameof(GetAllCommission)}] Obiektów do przekazania {doneObjects.Count}");

                if (!await confirmOverwrite("Pobierz zlecenia"))
                {
                    return;
                }
                else
                {
                    // The decision to overwrite is logged with the current user's ID, so the loss
                    // of unsent objects can be traced in the Serilog output.
                    Log.Warning($"[{nameof(GetAllCommission)}] Użytkownik {Settings.CurrentUser.UserID} zdecydowal o nadpisaniu danych");
                }

            }



            // False covers both a missing commission list and any exception inside getCommissions.
            // The completion toast below appears only on true.
            if (!await this.getCommissions())
            {
                await Shell.Current.DisplayAlert("Uwaga!", "Synchronizacja przerwana", "OK");
                return;
            }

            // A two-second toast in dark red on white. UpdateCommission and SendPhoto build the
            // same options with their own text.
            ToastOptions options = new ToastOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = Color.DarkRed,
                    Message = "Synchronizacja zakończona"
                },
                BackgroundColor = Color.White,
                Duration = TimeSpan.FromSeconds(2),
            };

            await Application.Current.MainPage.DisplayToastAsync(options);
        }

        /// <summary>
        /// Asked before a download overwrites finished objects that are still unsent.
        /// </summary>
        Task<bool> confirmOverwrite(string title) => Application.Current.MainPage.DisplayAlert(title, "W bazie są obiekty do przekazania." + Environment.NewLine + "Na pewno chcesz pobrać zlecenia?" + Environment.NewLine + Environment.NewLine + "Operacja nadpisze te dane!", "Tak", "Nie");

        /// <summary>
        /// Downloads and replaces local data in a fixed order: customers, commissions, objects with
        /// their photo rows, store items, then the reasons, products and refusals of each
        /// commission, and finally elements and survey questions. A list is saved only when the
        /// client returns non-null, except the commission list, whose absence returns false. An
        /// exception outside the inner per-list try blocks also ends the run with false, and
        /// whatever was already replaced stays replaced.
        /// </summary>
        async Task<bool> getCommissions()
        {
            try
            {
                // These flags and Startup.DoNotCheckMail stay set for the whole download. The
                // finally block resets them whether the method returns true, returns false or
                // throws.
                this.IsBusy = true;
                this.IsRefreshing = true;
                Startup.DoNotCheckMail = true;
                Log.Debug("Pobieranie zleceń");

                // A failed connection check or a pending login requirement triggers LoginSilent
                // with the saved user before the first data request.
                if (!await this.servicesClient.CheckConnectionAsync("GetAllCommission") || Settings.LoginRequired)
                {
                    Log.Warning("Sync wymaga logowania");
                    LoginViewModel loginVM = Startup.ServiceProvider.GetService<LoginViewModel>();
                    await loginVM.LoginSilent(Settings.CurrentUser);
                }

                Log.Debug("Sync rozpoczęcie");

                var remCustomer = await this.servicesClient.GetCustomersAsync();
                // records feeds both log lines. For a null response it reads 0, and the customer
                // table is left as it was.
                var records = remCustomer == null ? 0 : remCustomer.Count;
                await addToLog($"Pobrano {records} klientów z systemu...");

                var locCustomer = Startup.ServiceProvider.GetService<ICustomerDatabase>();
                if (remCustomer != null)
                {
                    // Deleting before adding makes the table hold exactly the downloaded list: 120
                    // local rows and 80 downloaded leave 80.
                    await locCustomer.DeleteAll();
                    await locCustomer.AddItemsAsync(remCustomer);
                    await addToLog($"Zapisano {records} klientów do bazy...");
                }


                var remCommissions = await this.servicesClient.GetCommissionAsync();
                // When the list is null, the null-conditional Count leaves the number blank in
                // this log line, just before the check below returns.
                await addToLog($"Pobrano {remCommissions?.Count} zleceń z systemu...");

                // Without a commission list the download stops here, before anything else is
                // cleared.
                if (remCommissions == null) return false;
                var locCommission = Startup.ServiceProvider.GetService<IDataCommission>();
                // Replaced wholesale, like customers. The same locCommission instance later
                // receives the reasons and refusals.
                await locCommission.DeleteAll();
                await locCommission.AddItemsAsync(remCommissions);

                await addToLog($"Zapisano {remCommissions?.Count} zleceń do bazy...");


                var remCommissionObjects = await this.servicesClient.GetCommisionObjectAsync();
                if (remCommissionObjects != null)
                {
                    // Objects and their photo rows are cleared together before the new objects are
                    // written. This is the loss the overwrite confirmation in the commands warns
                    // about: unsent objects and their photo records go here.
                    await this.objectDatabase.DeleteAll();
                    await this.objectDatabase.DeleteAllPhotos();
                    await this.objectDatabase.AddItemsAsync(remCommissionObjects);
                    await addToLog($"Zapisano {remCommissionObjects?.Count} Obiektów do bazy...");
                }

                
                var stores = await this.servicesClient.GetStoreAsync();
                if (stores != null)
                {
                    await this.storeDatabase.AddItemsAsync(stores);
                    await addToLog($"Zapisano {stores?.Count} pozycji w magazynie do bazy...");
                }

                // Reasons, refusals and products are cleared once, before the loop, and then
                // appended for each commission. After the loop the tables hold the lists of all
                // commissions; clearing inside the loop would keep only the last commission's
                // list.
                List<Models.CommissionReason> reasons = null;
                List<Models.CommissionProduct> products = null;
                List<Models.CommissionRefusal> refusals = null;
                await locCommission.DeleteAllReasons();
                await locCommission.DeleteAllRefusals();
                await this.elementDatabase.DeleteAllProducts();
                // Each commission needs three requests, made one after another; 10 commissions
                // mean 30 calls.
                foreach (var item in remCommissions)
                {
                    // A null list is only logged. A save that throws is caught for that list
                    // alone, so one bad commission does not stop the others. An exception from the
                    // fetch itself lies outside these try blocks and ends the whole download with
                    // false.
                    reasons = await this.servicesClient.GetCommissionReasonsAsync(item.CommissionId);
                    if (reasons == null)
                    {
                        Log.Debug($"[getCommissions] Brak REASONS dla CommissionID = {item.CommissionId}");
                    }
                    else
                    {
                        try
                        {
                            // The count is written to DataLog only when AddReasonsAsync reports
                            // true; a false result leaves no line.
                            if (await locCommission.AddReasonsAsync(reasons))
                            {
                                await addToLog($"Zapisano {reasons?.Count} powodów do bazy...");

                            }
                        }
                        catch (Exception ex)
                        {
                            await addToLog("!!! błąd zapisu powodów");
                            Log.Error(ex, $"[getCommissions] błąd zapisu REASONS dla CommissionID = {item.CommissionId}");
                        }
                    }

                    products = await this.servicesClient.GetCommissionProductAsync(item.CommissionId);
                    if (products == null)
                    {
                        await addToLog("! brak produktów do pobrania");
                        Log.Debug($"[getCommissions] Brak PRODUCTS dla CommissionID = {item.CommissionId}");
                    }
                    else
                    {
                        try
                        {
                            // Products go to the element database, not the commission one. As with
                            // reasons, only a true result is logged.
                            if (await this.elementDatabase.AddProductsAsync(products))
                            {
                                await addToLog($"Zapisano {products?.Count} produktów do bazy...");
                            }
                        }
                        catch (Exception ex)
                        {
                            await addToLog("!!! błąd zapisu produktów");
                            Log.Error(ex, $"[getCommissions] błąd zapisu PRODUCTS dla CommissionID = {item.CommissionId}");
                        }
                    }

                    refusals = await this.servicesClient.GetCommissionRefusalAsync(item.CommissionId);
                    if (refusals == null)
                    {
                        // This text contains the lowercase word that addToLog checks, so it also
                        // reaches Serilog as a warning.
                        await addToLog("! brak odmów do pobrania");
                        Log.Debug($"[getCommissions] Brak REFUSALS dla CommissionID = {item.CommissionId}");
                    }
                    else
                    {
                        try
                        {
                            if (await locCommission.AddRefusalsAsync(refusals))
                            {
                                await addToLog($"Zapisano {refusals?.Count} odmów do bazy...");
                            }
                        }
                        catch (Exception ex)
                        {
                            await addToLog("!!! błąd zapisu odmów");
                            Log.Error(ex, $"[getCommissions] błąd zapisu REFUSALS dla CommissionID = {item.CommissionId}");
                        }
                    }


                }


                // Fetched once for all objects, after the per-commission loop, rather than once
                // per commission.
                var elements = await this.servicesClient.GetCommisionObjectElementAsync();
                if (elements != null)
                {
                    elements.ForEach(e =>
                    {
                        // QtyMounted starts equal to QTY; an element with QTY 4 is stored with
                        // QtyMounted 4.
                        e.QtyMounted = e.QTY;
                    });
                    // The element table is cleared only when a list came back, so a null response
                    // keeps the old elements.
                    await this.elementDatabase.DeleteAll();
                    await this.elementDatabase.AddItemsAsync(elements);
                    await addToLog($"Zapisano {elements?.Count} pozycji elementów do bazy...");
                }

                var questions = await this.servicesClient.GetQuestionAsync();
                if (questions != null)
                {
                    // Questions are added here without a delete in this method; ClearDatabase is
                    // where this class empties the question table.
                    await this.questionDatabase.AddItemsAsync(questions);
                    await addToLog($"Zapisano {questions?.Count} pozycji ankiety do bazy...");
                }

                // Reached only when no exception escaped, so this line in DataLog means every step
                // above ran.
                await addToLog("Synchronizacja zakończona.");


                // False on an error, so the calling command reports the break instead of its
                // completion toast.
                return true;
            }
            catch (Exception ex)
            {
                // The exception goes only to Serilog, not to DataLog; the calling command shows
                // the interruption alert instead.
                Log.Error (ex, "Sync.Refresh");
                return false;
            }
            finally
            {
                // Reset in finally so that neither a failure nor an early return leaves the screen
                // busy or the flag set.
                Startup.DoNotCheckMail = false;
                this.IsBusy = false;
                this.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Generated as UpdateCommissionCommand. Unlike GetAllCommission, it checks the network
        /// before clearing DataLog, so an offline attempt keeps the previous log visible.
        /// </summary>
        [RelayCommand]
        async Task UpdateCommission()
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Shell.Current.DisplayAlert("Uwaga!", "Brak połączenia z internetem", "OK");
                Log.Warning("[UpdateCommission] Brak połączenia z internetem");
                return;
            }


            this.DataLog = "";

            Log.Debug("Wybrano Aktualizuj zlecenia");

            // Order matters: finished objects and their photos are uploaded first, leftover photos
            // next, and only then does getCommissions wipe and reload the local tables, after a
            // confirmation when finished objects are still unsent.
            await this.sendCommission();

            // sendPhotos runs whatever sendCommission achieved. Both catch their own exceptions,
            // so the command always reaches the overwrite check.
            await this.sendPhotos();

            // This check runs after the uploads, so only objects that GetItemsDoneAsync still
            // returns after sendCommission ask for confirmation. Declining ends the command with
            // the uploads already done.
            if ((await this.objectDatabase.GetItemsDoneAsync()).Count > 0
                && !await confirmOverwrite("Aktualizuj zlecenia"))
            {
                return;
            }

            if (!await this.getCommissions())
            {
                await Shell.Current.DisplayAlert("Uwaga!", "Synchronizacja przerwana", "OK");
                return;
            }

            Log.Debug("Zakończono Aktualizuj zlecenia");

            ToastOptions options = new ToastOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = Color.DarkRed,
                    Message = "Aktualizacja zakończona"
                },
                BackgroundColor = Color.White,
                Duration = TimeSpan.FromSeconds(2),
            };

            await Application.Current.MainPage.DisplayToastAsync(options);
        }


        /// <summary>
        /// Uploads each object that GetItemsDoneAsync returns. For an object with IsMountedStatus 1
        /// it sends the photos, then the elements, then the survey results, and each stage runs
        /// only while isError is still false. Objects with any other mount status go straight to
        /// the object post. The object is posted last and gets Status 5 only when isError stayed
        /// false; only then are its sent photo files and rows deleted.
        /// </summary>
        async Task sendCommission()
        {
            // The flags are set before the try block here, but the finally block still resets them
            // and DoNotCheckMail on every exit.
            this.IsBusy = true;
            this.IsRefreshing = true;
            Log.Debug("Wysyłanie zleceń");

            try
            {
                Startup.DoNotCheckMail = true;
                if (!await this.servicesClient.CheckConnectionAsync("UpdateCommission") || Settings.LoginRequired)
                {
                    Log.Warning("SyncUpdate wymaga logowania");
                    LoginViewModel loginVM = Startup.ServiceProvider.GetService<LoginViewModel>();
                    await loginVM.LoginSilent(Settings.CurrentUser);
                }
                Log.Debug("Sync Update rozpoczęcie");

                var objects = await this.objectDatabase.GetItemsDoneAsync();
                if (objects.Count > 0)
                {
                    await addToLog($"Obiektów do przekazania {objects.Count}");

                    foreach (var item in objects)
                    {
                        // Reset for each object, so one object's failure does not stop the next
                        // object from being sent.
                        var isError = false;
                        bool postResponse = false;

                        if (item.IsMountedStatus == 1)
                        {
                            var photos = await this.objectDatabase.GetPhotosDone(item.CommissionObjectID);
                            if (photos.Count > 0)
                            {
                                // sentCount adds photos already marked Sent to photos confirmed
                                // now. With 3 photos, one already Sent and two confirmed in this
                                // run, the log reads 3 of 3.
                                int sentCount = 0;
                                await addToLog($"Dla obiektu [{item.CommissionObjectID}] [{item.City} {item.StreetWithNo}] zdjęć do przekazania {photos.Count}");
                                foreach (var photo in photos)
                                {
                                    // The list may hold photos marked Sent by an earlier run whose
                                    // object post failed. They count toward sentCount without
                                    // being uploaded again.
                                    if (photo.Status != null && photo.Status.Equals("Sent"))
                                    {
                                        sentCount += 1; //podbnijmy, by pomiędzy logami wskoczył prawidłowy komunikat
                                    }
                                    else
                                    {
                                        PhotoRequest photoRequest = _mapper.Map<PhotoRequest>(photo);

                                        var photoPath = "";
                                        // FullPath is tried first and FullPathOri second. An empty
                                        // photoPath means neither file exists.
                                        if (File.Exists(photo.FullPath))
                                        {
                                            photoPath = photo.FullPath;
                                        }
                                        else if (File.Exists(photo.FullPathOri))
                                        {
                                            photoPath = photo.FullPathOri;
                                            Log.Warning("[sendCommission] brak zdjęcia {FullPath} ale jest {FullPathOri}", photo.FullPath, photo.FullPathOri);
                                        }
                                        else
                                        {
                                            Log.Warning("[sendCommission] brak zdjęcia {FullPath} oraz {FullPathOri}", photo.FullPath, photo.FullPathOri);
                                        }

                                        // An Img already filled in by the mapper is kept. The file
                                        // is read and Base64-encoded only when the mapped value is
                                        // empty and a path was found.
                                        if (string.IsNullOrEmpty(photoRequest.Img))
                                        {
                                            if (!string.IsNullOrEmpty(photoPath))
                                            {
                                                photoRequest.Img = Convert.ToBase64String(File.ReadAllBytes(photoPath));
                                            }
                                        }

                                        //sprawdzamy czy udało się pobrać zdjęcie
                                        if (string.IsNullOrEmpty(photoRequest.Img))
                                        {
                                            // A photo with no image marks the object as failed,
                                            // and its row is saved with the status Lack.
                                            isError = true;
                                            await addToLog("Brak zdjęcia " + photo.FileName);

                                            //update foto in database to LACK image
                                            photo.Status = "Lack";
                                            await this.objectDatabase.AddPhoto(photo);

                                            Log.Warning("[sendCommission] ObjectId={ObjectID} usunięcie info z bazy o zdjęciu {photo}", item.CommissionObjectID, photo.FullPath);
                                        }

                                        // When the first PostPhoto call returns false, it is tried
                                        // once more after a one-second pause.
                                        postResponse = await this.servicesClient.PostPhoto(photoRequest, photoPath);
                                        ///czasem potrzebny jest drugie wywołane, by wiadomość dotarła, ta część to obejście
                                        if (!postResponse)
                                        {
                                            Log.Warning($"[sendCommission].PostPhoto ObjectId={item.CommissionObjectID} pierwsze wywołanie FALSE, czekam 1s i ponowaiam");
                                            await Task.Delay(1000);
                                            postResponse = await this.servicesClient.PostPhoto(photoRequest, photoPath);
                                        }

                                        if (postResponse)
                                        {
                                            Log.Debug("[sendCommission] przekazano {ID} {FileName}", photoRequest.ID, photo.FileName);
                                            // A true post is not enough: CheckPhoto must confirm
                                            // the ID on the server before the photo counts and is
                                            // saved as Sent. A failed check marks the object as
                                            // failed.
                                            if (await this.servicesClient.CheckPhoto(photoRequest.ID))
                                            {
                                                sentCount += 1;

                                                Log.Debug("[sendCommission] CheckPhoto potwierdzono {PhotoID}", photoRequest.ID);

                                                photo.Status = "Sent";
                                                // A failure to save the Sent status is logged but
                                                // does not fail the object; the database row keeps
                                                // its previous status.
                                                try
                                                {
                                                    await this.objectDatabase.AddPhoto(photo);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Error(ex, "[sendCommission] objectDatabase.AddPhoto {FileName}", photoRequest.FileName);
                                                }
                                            }
                                            else
                                            {
                                                await addToLog("!!! problem z przekazaniem zdjęcia " + photo.FileName);
                                                isError = true;
                                            }
                                        }
                                        else
                                        {
                                            Log.Warning("[sendCommission].PostPhoto ObjectId={ObjectID} problem z przesłaniem zdjęcia {photo}", item.CommissionObjectID, photo.FullPath);
                                        }
                                    }
                                }

                                //czy przesłany choć jeden plik?
                                if (sentCount > 0)
                                {
                                    await addToLog($"Przekazano zdjęć {sentCount} z {photos.Count}");
                                }
                                else
                                {
                                    // sentCount 0 with no recorded error still fails the object.
                                    // As a result, a mounted object is posted only after at least
                                    // one photo has been confirmed or was already Sent.
                                    if (!isError)
                                    {
                                        Log.Warning("[sendCommission] ObjectId={ObjectID} sentCount=0 a nie wykryto błędu!", item.CommissionObjectID);
                                        isError = true; //to tak nie powinno się zdarzyć logicznie
                                    }
                                    await addToLog("! Nie przekazano zdjęć");
                                }
                            }
                            else
                            {
                                // A mounted object with no photo rows at all is never posted.
                                isError = true;
                                await addToLog("! Brak zdjęć do przekazania");

                            }

                            if (!isError)
                            {
                                //elementy
                                var elements = await this.elementDatabase.GetItemsAsync(item.CommissionObjectID);
                                if (elements.Count > 0)
                                {
                                    await addToLog($"Dla obiektu {item.City} {item.StreetWithNo} elementów do przekazania {elements.Count}");

                                    //zmapowanie i wysyłka
                                    var requests = _mapper.Map<List<ObjectElementRequest>>(elements);
                                    postResponse = await this.servicesClient.PostObjectElement(requests);
                                    await addToLog(postResponse ? "przekazano" : "!!! wystąpił błąd");

                                    if (!postResponse)
                                    {
                                        isError = true;
                                    }
                                }
                                else
                                {
                                    await addToLog("Brak elementów do przekazania");
                                }
                            }

                            if (!isError)
                            {
                                //ankiety
                                var questions = await this.questionDatabase.GetResultsAsync(item.CommissionObjectID);
                                if (questions.Count > 0)
                                {
                                    await addToLog($"Dla obiektu {item.City} {item.StreetWithNo} ankiet do przekazania {questions.Count}");

                                    var requests = _mapper.Map<List<QuestionRequest>>(questions);
                                    postResponse = await this.servicesClient.PostQuestion(requests);
                                    await addToLog(postResponse ? "przekazano" : "!!! wystąpił błąd");

                                    if (!postResponse)
                                    {
                                        isError = true;
                                    }
                                }
                                else
                                {
                                    await addToLog("Brak ankiet do przekazania");
                                }
                            }
                        }

                        // Reached by every object whose isError stayed false. This includes
                        // objects whose IsMountedStatus is not 1, which never entered the photo,
                        // element and survey stages.
                        if (!isError)
                        {
                            await addToLog("Wysyłka obiektu " + item.CommissionObjectID);

                            ///uwaga! ustawienie statusu na przekazany tylko tutaj - tylko jak wszystko poszło prawidłowo

                            var request = _mapper.Map<CommissionObjectRequest>(item);

                            postResponse = await this.servicesClient.PostObject(request);
                            if (postResponse)
                            {
                                await addToLog("Obiekt wysłany " + item.CommissionObjectID);
                                // Status 5 is written only after the server accepted the object. A
                                // failed post leaves the local status unchanged.
                                item.Status = 5;
                                await this.objectDatabase.SaveObjectAsync(item);

                                // Photos are read again from the database so that the Sent
                                // statuses saved above are seen. Only Sent photos lose their
                                // FullPath file and their row; FullPathOri is not deleted here,
                                // and photos that are not Sent stay in place.
                                var objectPhotos = await this.objectDatabase.GetPhotosDone(item.CommissionObjectID);
                                foreach (var photo in objectPhotos)
                                {
                                    // The try block covers a single photo, so a failed delete is
                                    // logged and the remaining photos are still processed.
                                    try
                                    {
                                        //jak przekazano to kasujemy plik i zdjęcie z bazy
                                        if (photo.Status != null && photo.Status.Equals("Sent"))
                                        {
                                            File.Delete(photo.FullPath);
                                            await this.objectDatabase.DeletePhoto(photo);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex, "[sendCommission] Delete problem {FileName}", photo.FileName);
                                    }
                                }
                            }
                            else
                            {
                                await addToLog("Błąd wysłania obiektu " + item.CommissionObjectID);
                            }
                        }
                        else
                        {
                            await addToLog("Przerwane wysyłanie obiektu " + item.CommissionObjectID);
                        }

                    }
                }
                else
                {
                    await addToLog("! Brak obiektów do przekazania");
                }

                await addToLog("Aktualizacja zakończona.");


                // Returning inside the try still runs the finally block below.
                return;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Sync.Refresh");
            }
            finally
            {
                Startup.DoNotCheckMail = false;
                this.IsBusy = false;
                this.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Generated as SendPhotoCommand. It runs sendCommission, the per-object upload of photos,
        /// elements, survey results and objects; sendPhotos is called only from UpdateCommission.
        /// </summary>
        [RelayCommand]
        async Task SendPhoto()
        {
            this.DataLog = "";

            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Shell.Current.DisplayAlert("Uwaga!", "Brak połączenia z internetem", "OK");
                Log.Warning("[SendPhoto] Brak połączenia z internetem");
                return;
            }

            await this.sendCommission();

            ToastOptions options = new ToastOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = Color.DarkRed,
                    Message = "Wysyłanie zdjęć zakończone"
                },
                BackgroundColor = Color.White,
                Duration = TimeSpan.FromSeconds(2),
            };

            await Application.Current.MainPage.DisplayToastAsync(options);
        }

        /// <summary>
        /// Uploads the photo rows from GetAllPhotos on their own, whichever object they belong to.
        /// Each photo is read only from FullPath, always Base64-encoded anew, posted once and
        /// confirmed with CheckPhoto; after that its row and both files are deleted. Failures are
        /// logged per photo and leave the row for a later run. Unlike the other two workers, this
        /// one does not touch Startup.DoNotCheckMail.
        /// </summary>
        async Task sendPhotos()
        {
            this.IsBusy = true;
            this.IsRefreshing = true;
            Log.Debug("Wysyłanie zdjęć");

            try
            {
                if (!await this.servicesClient.CheckConnectionAsync("SendPhoto") || Settings.LoginRequired)
                {
                    Log.Warning("SyncPhoto wymaga logowania");
                    LoginViewModel loginVM = Startup.ServiceProvider.GetService<LoginViewModel>();
                    await loginVM.LoginSilent(Settings.CurrentUser);
                }
                Log.Debug("Sync Photo rozpoczęcie");

                //wysyłamy zdjęcia niezależnie od obiektów
                var photos = await this.objectDatabase.GetAllPhotos();

                if (photos.Count > 0)
                {
                    int sentCount = 0;
                    await addToLog($"Zdjęć do przekazania {photos.Count}");

                    foreach (var photo in photos)
                    {
                        // Sent photos belong to an object whose post failed; they stay for its
                        // next upload, which counts them without sending them again.
                        if (photo.Status == "Sent") continue;
                        var photoRequest = _mapper.Map<PhotoRequest>(photo);
 
                        // There is no fallback to FullPathOri here: a photo whose FullPath file is
                        // missing is only reported and kept.
                        if (File.Exists(photo.FullPath))
                        {
                            photoRequest.Img = Convert.ToBase64String(File.ReadAllBytes(photo.FullPath));

                            // When the post succeeds but CheckPhoto fails, nothing is added to
                            // DataLog and the row stays for a later run.
                            if (await this.servicesClient.PostPhoto(photoRequest,photo.FullPath))
                            {
                                Log.Debug("[sendPhotos] przekazano {ID} {FileName}", photoRequest.ID, photo.FileName);

                                if (await this.servicesClient.CheckPhoto(photoRequest.ID))
                                {
                                    sentCount += 1;
                                    Log.Debug("[sendPhotos] CheckPhoto potwierdzono {PhotoID}", photoRequest.ID);

                                    try
                                    {
                                        // The row is deleted before the files, so if DeletePhoto
                                        // throws, both files remain. File.Delete does not throw
                                        // for a path that no longer exists.
                                        await this.objectDatabase.DeletePhoto(photo);
                                        File.Delete(photo.FullPath);
                                        File.Delete(photo.FullPathOri);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex, "[sendPhotos] Delete problem {FileName}", photoRequest.FileName);
                                    }
                                }
                            }
                            else
                            {
                                await addToLog("problem z przekazaniem zdjęcia " + photo.FileName);
                            }
                        }
                        else
                        {
                            await addToLog("Brak zdjęcia " + photo.FileName);
                        }
                    }

                    //czy przesłany choć jeden plik?
                    if (sentCount > 0)
                    {
                        await addToLog($"Przekazano {sentCount}");
                    }
                    else
                    {
                        await addToLog("Nie przekazano zdjęć");
                    }
                }
                else
                {
                    await addToLog("Brak zdjęć do przekazania");
                }

                await addToLog("Wysyłka zdjęć zakończona.");

                return;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[{Method}]", nameof(sendPhotos));
            }
            finally
            {
                this.IsBusy = false;
                this.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Generated as ClearDatabaseCommand. It needs no network and, once confirmed, deletes
        /// local data without uploading anything first.
        /// </summary>
        [RelayCommand]
        async Task ClearDatabase()
        {
            Log.Warning("[ClearDatabase] użytkownik chce wyczyścić bazę danych");
            var doneObjects = await this.objectDatabase.GetItemsDoneAsync();
            bool answer;
            if (doneObjects.Count > 0)
            {
                // Written to DataLog before the question is shown. Confirming clears DataLog
                // below, so this line stays visible only when the user declines.
                await addToLog($"[{nameof(ClearDatabase)}] Obiektów do przekazania {doneObjects.Count}");

                answer = await Application.Current.MainPage.DisplayAlert("Baza danych", "W bazie są obiekty do przekazania." + Environment.NewLine + "Na pewno chcesz wyczyść bazę?", "Tak", "Nie");
            }
            else
            {
                answer = await Application.Current.MainPage.DisplayAlert("Baza danych", "Czy na pewno usunąć wszystkie dane z bazy danych?", "Tak", "Nie");
            }

            if (answer)
            {
                Log.Warning("[ClearDatabase] użytkownik potwierdził czyszczenie bazy danych");
                this.DataLog = "";

                await addToLog("Czyszczenie klientów");
                // GetRequiredService throws when the type is not registered. Nothing here catches
                // that exception, so the clearing would stop partway.
                var customerDatabase = Startup.ServiceProvider.GetRequiredService<ICustomerDatabase>();
                await customerDatabase.DeleteAll();
                await addToLog("Zrobione");

                await addToLog("Czyszczenie zleceń");
                var commissionDatabase = Startup.ServiceProvider.GetRequiredService<IDataCommission>(); 
                await commissionDatabase.DeleteAll();
                await addToLog("Zrobione");

                await addToLog("Czyszczenie magazynu");
                await this.storeDatabase.DeleteAll();
                await addToLog("Zrobione");

                await addToLog("Czyszczenie obiektów");
                await this.objectDatabase.DeleteAll();
                await addToLog("Zrobione");

                await addToLog("Czyszczenie zdjęć");
                await this.objectDatabase.DeleteAllPhotos();
                await addToLog("Zrobione");

                await addToLog("Czyszczenie elementów");
                await this.elementDatabase.DeleteAll();
                await addToLog("Zrobione");

                await addToLog("Czyszczenie ankiet");
                await this.questionDatabase.DeleteAll();
                await addToLog("Zrobione");

                await addToLog("Czyszczenie zdjęć");
                // Removes only .jpg files that sit directly in AppDataDirectory; GetFiles without
                // a search option does not look into subdirectories. Each file has its own try
                // block, so one failing delete does not stop the rest.
                DirectoryInfo di = new DirectoryInfo(FileSystem.AppDataDirectory);
                //pliki kasowane od najnowszego do najstarszego
                foreach (var file in di.GetFiles("*.jpg").OrderByDescending(fi => fi.CreationTime).ToList())
                {
                    try
                    {
                        File.Delete(file.FullName);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "[ClearDatabase] błąd usuwania pliku " + file.FullName);
                    }
                }

                await addToLog("Zrobione");

                // Sent only after all tables and files above have been cleared, so recipients of
                // the default WeakReferenceMessenger get it only then.
                WeakReferenceMessenger.Default.Send(new ClearedDatabaseMessage(nameof(ClearDatabase)));
            }
        }

        /// <summary>
        /// Shows a warning alert when offline and does nothing otherwise. It returns no result, so
        /// callers cannot branch on it.
        /// </summary>
        public async Task CheckConnection()
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Shell.Current.DisplayAlert("Internet", "UWAGA!" + Environment.NewLine + "Wykryto brak dostępu do Internetu.", "OK");
            }
        }

        /// <summary>
        /// Chooses the Serilog level with a case-sensitive substring test: "! brak produktów do
        /// pobrania" and "problem z przekazaniem zdjęcia x" go to Warning, while "Brak zdjęcia x"
        /// with a capital B goes to Information. The method contains no await, so its task has
        /// already completed when it returns.
        /// </summary>
        async Task addToLog(string msg)
        {
            if (msg.Contains("brak") || msg.Contains("problem"))
            {
                Log.Warning(msg);
            }
            else
            {
                Log.Information(msg);
            }

            // Each message is preceded by a newline, so the first message after DataLog is cleared
            // leaves an empty first line.
            DataLog = DataLog + Environment.NewLine + msg;
        }
    }
}
