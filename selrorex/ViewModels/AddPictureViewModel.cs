/*
 * Drives a page where the user narrows a customer, commission, city, object and address chain down
 * to one commission object, records whether it was mounted or refused, attaches camera or gallery
 * photos and then closes the object. Each selection command loads the next list from the databases
 * and auto-selects when only one choice exists. SetCommissionObject walks the same chain itself
 * for an ObjectID passed through Shell navigation, and isSettingObject makes the selection
 * commands stand aside while it runs. Assembly and survey happen on other pages; CheckQuery reads
 * the MountedDone and QuestionDone query values on return to mark those steps done. Finish
 * enforces the rules for the chosen status and saves the object as done, and a photo that cannot
 * be stored triggers an upload of the database and logs for diagnosis.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ExifLibrary;
using selrorex.Code;
using selrorex.Extensions;
using selrorex.Messages;
using selrorex.Models;
using selrorex.Models.Request;
using selrorex.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace selrorex.ViewModels;

[QueryProperty(nameof(MountedDone), nameof(MountedDone))]
[QueryProperty(nameof(QuestionDone), nameof(QuestionDone))]
[QueryProperty(nameof(ObjectID), nameof(ObjectID))]
[QueryProperty(nameof(CustomerID), nameof(CustomerID))]
public partial class AddPictureViewModel : BaseViewModelGen, IRecipient<ClearedDatabaseMessage>
{
    #region Parameters
    /// <summary>
    /// Filled by Shell from navigation query parameters of the same names, as declared by the
    /// QueryProperty attributes on the class. MountedDone and QuestionDone count as set when
    /// non-empty. ObjectID selects an object, and the value "00" makes SetCommissionObject fall
    /// back to a refresh. CustomerID is read by LoadData.
    /// </summary>
    public string MountedDone { get; set; }
    public string QuestionDone { get; set; }
    public string ObjectID { get; set; }
    public string CustomerID { get; set; }

    /// <summary>
    /// The CommunityToolkit generator turns each attributed field into a public property with
    /// change notification. NotifyPropertyChangedFor also raises the listed computed properties,
    /// but only when the whole object is replaced; changes to its members are announced by hand
    /// elsewhere.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsObjectSelected)), NotifyPropertyChangedFor(nameof(QuestionButtonText)), NotifyPropertyChangedFor(nameof(IsPhotoEnabled))]
    CommissionObject selectedCommisionObject;
    /// <summary>
    /// The five list and selection pairs below form the cascade customer, commission, city, object,
    /// address. Each list is replaced by its Load method, and SetCommissionObject may reduce a list
    /// to a single entry built from the object's own values.
    /// </summary>
    [ObservableProperty]
    ObservableCollection<Customer> customers;
    [ObservableProperty]
    Customer selectedCustomer;
    [ObservableProperty]
    ObservableCollection<Commission> commissions;
    [ObservableProperty]
    Commission selectedCommission;
    [ObservableProperty]
    ObservableCollection<Cities> cities;
    [ObservableProperty]
    Cities selectedCity;
    [ObservableProperty]
    ObservableCollection<Objects> objects;
    [ObservableProperty]
    Objects selectedObject;
    [ObservableProperty]
    ObservableCollection<Addresses> addresses;
    [ObservableProperty]
    Addresses selectedAddress;

    string _selectPictureTitle;

    /// <summary>
    /// Photos is a plain List, so adding items does not notify the view; code that adds photos
    /// raises SelectPictureTitle itself afterwards.
    /// </summary>
    [ObservableProperty]
    List<PhotoCollection> photos;

    /// <summary>
    /// Choices for the mounted question, built in the constructor: value 1 means mounted and 2
    /// means not mounted, the same numbers IsMountedChanged copies into IsMountedStatus.
    /// </summary>
    [ObservableProperty]
    ObservableCollection<ItemValue> isMounted;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NotMountedVisible))]
    ItemValue selectedIsMounted;

    [ObservableProperty]
    ObservableCollection<ItemValue> refusal;

    /// <summary>
    /// Refusal reasons for the selected commission, reloaded by setRefusals. A reason with
    /// AddComment set makes ReasonVisible true and makes Finish require remarks.
    /// </summary>
    [ObservableProperty]
    ObservableCollection<CommissionRefusal> refusalItems;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ReasonVisible))]
    CommissionRefusal selectedRefusal;
    #endregion

    readonly IImageResize _imageResize;
    readonly ISettingDatabase _settingDB;
    readonly ICustomerDatabase _customerDB;
    readonly IQuestionDatabase _questionDB;
    readonly IDataCommission _commisionDB;
    readonly IElementDatabase _elementDB;
    readonly IDataCommissionObject _commisionObjectDB;
    readonly IServicesClient _servicesClient;

    /// <summary>
    /// Set while SetCommissionObject drives the cascade. LoadData and the Changed commands return
    /// early while it is set, so the selections assigned there do not start competing reloads.
    /// </summary>
    bool isSettingObject;
    /// <summary>
    /// Mark that the assembly or survey page was opened from here, so the next CheckQuery treats
    /// the returning query values as completion rather than as a new object to select.
    /// </summary>
    bool assemblyRun;
    bool queryRun;
    /// <summary>
    /// Numbers of questions and elements for the selected object, filled by CheckQuestionAvailable
    /// and CheckAssemblyAvailable and reset to 0 on refresh or when no object is found.
    /// </summary>
    int queryCount;
    int assemblyCount;

    #region PublicProperties
    /// <summary>
    /// Each Is...Enabled flag is true only when its list exists and holds at least one item.
    /// Callers raise these by name after reloading, because replacing a list does not notify them.
    /// </summary>
    public bool IsCommissionEnabled
    {
        get
        {
            if (Commissions?.Count > 0) return true;
            return false;
        }
    }
    public bool IsObjectEnabled
    {
        get
        {
            if (Objects?.Count > 0) return true;
            return false;
        }
    }
    public bool IsCitiesEnabled
    {
        get
        {
            if (Cities?.Count > 0) return true;
            return false;
        }
    }
    public bool IsAddressesEnabled
    {
        get
        {
            if (Addresses?.Count > 0) return true;
            return false;
        }
    }

    /// <summary>
    /// The survey opens only for an object with mounted status 1 and at least one question; an
    /// object with no questions already had QuestionDone set by CheckQuestionAvailable.
    /// </summary>
    public bool IsQuestionEnabled
    {
        get
        {
            if (SelectedCommisionObject != null && SelectedCommisionObject.IsMountedStatus == 1 && queryCount > 0) return true;
            return false;
        }
    }

    /// <summary>
    /// The default label shows while no object is selected. The alternative label appears only for
    /// a selected object with an element count of 0, which CheckAssemblyAvailable also treats as
    /// assembly done.
    /// </summary>
    public string AssemblyButtonText
    {
        get
        {
            if (SelectedCommisionObject != null && assemblyCount > 0) return "Montaż elementów";
            if (SelectedCommisionObject == null) return "Montaż elementów";
            return "Brak montażu";
        }
    }

    /// <summary>
    /// Same rule as AssemblyButtonText, driven by queryCount instead of assemblyCount.
    /// </summary>
    public string QuestionButtonText
    {
        get
        {
            if (SelectedCommisionObject != null && queryCount > 0) return "Przejdź do Ankiety";
            if (SelectedCommisionObject == null) return "Przejdź do Ankiety";
            return "Brak Ankiety";
        }
    }
    public bool IsObjectSelected
    {
        get
        {
            if (SelectedCommisionObject != null && SelectedCommisionObject.IsMountedStatus == 1) return true;
            return false;
        }
    }
    /// <summary>
    /// IsObjectSelected requires status 1, while this accepts any positive status, so photos can
    /// also be added for a not-mounted object with status 2.
    /// </summary>
    public bool IsPhotoEnabled
    {
        get
        {
            if (SelectedCommisionObject != null && SelectedCommisionObject.IsMountedStatus > 0) return true;
            return false;
        }
    }
    /// <summary>
    /// The refusal remarks field is shown only for a reason that asks for a comment.
    /// </summary>
    public bool ReasonVisible
    {
        get
        {
            if (SelectedRefusal != null && SelectedRefusal.AddComment) return true;
            return false;
        }
    }

    /// <summary>
    /// Returns false once the object has non-empty refusal remarks. It returns true otherwise,
    /// including when no object is selected, because the null-conditional comparison with 0 is then
    /// false.
    /// </summary>
    public bool IsReasonRemarksVisible
    {
        get
        {
            if ((SelectedCommisionObject?.RefusalRemarks.Length) > 0) return false;
            return true;
        }
    }

    /// <summary>
    /// Same rule as IsReasonRemarksVisible, applied to the general remarks.
    /// </summary>
    public bool IsRemarksVisible
    {
        get
        {
            if ((SelectedCommisionObject?.Remarks.Length) > 0) return false;
            return true;
        }
    }

    /// <summary>
    /// True only for the "not mounted" choice, value 2 in the constructor's list.
    /// </summary>
    public bool NotMountedVisible
    {
        get
        {
            if (SelectedIsMounted != null)
            {
                if (SelectedIsMounted.Value.Equals(2)) return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Finish is enabled for a mounted object (status 1) once both assembly and survey are done. It
    /// is also enabled for a not-mounted object (status 2) once RefusalStatus is positive;
    /// RefusalChanged sets 99, which meets that condition.
    /// </summary>
    public bool IsFinishEnabled
    {
        get
        {
            if (SelectedCommisionObject != null)
            {
                if ((SelectedCommisionObject.IsMountedStatus == 1 && SelectedCommisionObject.MountedDone && SelectedCommisionObject.QuestionDone) |
                    (SelectedCommisionObject.IsMountedStatus == 2 && SelectedCommisionObject.RefusalStatus > 0)) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Adds the photo count to the label when there are photos, e.g. 3 photos give "Dodaj zdjęcie
    /// (3)" and an empty list gives the plain text.
    /// </summary>
    public string SelectPictureTitle
    {
        get
        {
            if (Photos.Count > 0) return string.Format("Dodaj zdjęcie ({0})", Photos?.Count);
            return "Dodaj zdjęcie";
        }
        set
        {
            _selectPictureTitle = value;
            OnPropertyChanged("SelectPictureTitle");
        }
    }

    /// <summary>
    /// Returns a fixed glyph string once assembly is done and an empty string otherwise, so the
    /// icon appears only after completion; QuestionButtonImage follows the same rule for the
    /// survey.
    /// </summary>
    public string AssemblyButtonImage
    {
        get
        {
            if (SelectedCommisionObject != null && SelectedCommisionObject.MountedDone) return "\uDB80\uDD2C";
            return "";
        }
    }
    public string QuestionButtonImage
    {
        get
        {
            if (SelectedCommisionObject != null && SelectedCommisionObject.QuestionDone) return "\uDB80\uDD2C";
            return "";
        }
    }
    /// <summary>
    /// The Finish and gallery buttons swap grid places depending on IsGetPhoto. When gallery
    /// picking is on, Finish spans both columns of row 2 and the gallery button sits in row 1,
    /// column 1. When it is off, Finish takes row 1, column 1 and the hidden gallery button moves
    /// to row 2.
    /// </summary>
    public string FinishGridRow
    {
        get
        {
            if (IsGetPhoto) return "2";
            return "1";
        }
    }
    public string FinishGridColumn
    {
        get
        {
            if (IsGetPhoto) return "0";
            return "1";
        }
    }
    public string FinishGridColumnSpan
    {
        get
        {
            if (IsGetPhoto) return "2";
            return "1";
        }
    }

    public bool GetPhotoIsVisible
    {
        get
        {
            return IsGetPhoto;
        }
    }

    /// <summary>
    /// Mirror image of the Finish placement above, so the two buttons never share a cell.
    /// </summary>
    public string GetPhotoGridRow
    {
        get
        {
            if (!IsGetPhoto) return "2";
            return "1";
        }
    }
    public string GetPhotoGridColumn
    {
        get
        {
            if (!IsGetPhoto) return "0";
            return "1";
        }
    }
    public string GetPhotoGridColumnSpan
    {
        get
        {
            if (!IsGetPhoto) return "2";
            return "1";
        }
    }
    #endregion

    /// <summary>
    /// Shows the gallery button until CheckGetPhotoVisible has read the setting.
    /// </summary>
    bool IsGetPhoto = true;

    #region Konstruktor
    /// <summary>
    /// Builds the fixed choice lists, keeps the injected services, starts a background location
    /// lookup and registers for ClearedDatabaseMessage. The Refusal list with values 1 to 3 is
    /// separate from RefusalItems, which comes from the database.
    /// </summary>
    public AddPictureViewModel(
        IImageResize imageResize,
        ISettingDatabase settingDatabase,
        ICustomerDatabase customerDatabase,
        IQuestionDatabase questionDatabase,
        IElementDatabase elementDatabase,
        IDataCommission commissionDatabase,
        IDataCommissionObject commissionObjectDatabase,
        IServicesClient servicesClient
    )
    {
        Photos = new();
        IsMounted = new();
        IsMounted.Add(new() { Name = "Tak", Value = 1 });
        IsMounted.Add(new() { Name = "Nie", Value = 2 });
        Refusal = new();
        Refusal.Add(new() { Name = "Zlikwidowano", Value = 1 });
        Refusal.Add(new() { Name = "Odmowa", Value = 2 });
        Refusal.Add(new() { Name = "Inny", Value = 3 });

        _imageResize = imageResize;
        _settingDB = settingDatabase;
        _customerDB = customerDatabase;
        _questionDB = questionDatabase;
        _commisionDB = commissionDatabase;
        _elementDB = elementDatabase;
        _commisionObjectDB = commissionObjectDatabase;
        _servicesClient = servicesClient;

        // The task is neither awaited nor observed, so the constructor returns before the location
        // lookup ends, and any exception from it stays inside the task.
        Task.Run(async () =>
        {
            await Settings.GetCurrentLocation();
        });
        // The default messenger holds this instance through a weak reference, so registering alone
        // does not keep the view model alive; Receive handles the message.
        WeakReferenceMessenger.Default.Register(this);
    }

    #endregion

    /// <summary>
    /// Reads GETPHOTO_ENABLE with a default of true, then raises every layout property that depends
    /// on it, because IsGetPhoto is a plain field without notification.
    /// </summary>
    public async Task CheckGetPhotoVisible()
    {
        var getPhotoEnable = await _settingDB.GetValue("GETPHOTO_ENABLE", true);
        IsGetPhoto = (bool)getPhotoEnable;
        OnPropertyChanged("FinishGridColumn");
        OnPropertyChanged("FinishGridColumnSpan");
        OnPropertyChanged("FinishGridRow");
        OnPropertyChanged("GetPhotoGridColumn");
        OnPropertyChanged("GetPhotoGridColumnSpan");
        OnPropertyChanged("GetPhotoGridRow");
        OnPropertyChanged("GetPhotoIsVisible");
    }

    /// <summary>
    /// Raised on each edit, so IsRemarksVisible is recomputed from the current text.
    /// </summary>
    [RelayCommand]
    async Task RemarkTextChanged()
    {
        OnPropertyChanged("IsRemarksVisible");
    }

    [RelayCommand]
    async Task ReasonRemarkTextChanged()
    {
        OnPropertyChanged("IsReasonRemarksVisible");
    }

    /// <summary>
    /// Records the chosen reason on the object and saves it at once. RefusalStatus becomes 99,
    /// which counts as a set refusal for IsFinishEnabled and Finish, and RefusalID links the
    /// reason.
    /// </summary>
    [RelayCommand]
    async Task RefusalChanged()
    {
        if (SelectedRefusal != null && SelectedCommisionObject != null)
        {
            SelectedCommisionObject.RefusalStatus = 99;
            SelectedCommisionObject.RefusalID = SelectedRefusal.RefusalID;
            await _commisionObjectDB.SaveObjectAsync(SelectedCommisionObject);
        }
        OnPropertyChanged("IsFinishEnabled");
    }
    /// <summary>
    /// Copies the chosen value (1 mounted, 2 not mounted) into IsMountedStatus and saves the
    /// object. The dependent flags are raised by hand, because changing a member of the object does
    /// not notify them.
    /// </summary>
    [RelayCommand]
    async Task IsMountedChanged()
    {
        if (SelectedIsMounted != null && SelectedCommisionObject != null)
        {
            SelectedCommisionObject.IsMountedStatus = SelectedIsMounted.Value;
            await _commisionObjectDB.SaveObjectAsync(SelectedCommisionObject);
        }
        OnPropertyChanged("IsPhotoEnabled");
        OnPropertyChanged("IsObjectSelected");
        OnPropertyChanged("IsQuestionEnabled");
    }

    /// <summary>
    /// Sets queryRun and clears both done values before navigating. On return, CheckQuery then
    /// takes a non-empty QuestionDone as the survey just finished, not as a value left from an
    /// earlier trip.
    /// </summary>
    [RelayCommand]
    async Task Query()
    {
        queryRun = true;
        QuestionDone = string.Empty;
        MountedDone = string.Empty;
        await Shell.Current.GoToAsync($"QueryPage?ObjectID={SelectedCommisionObject?.CommissionObjectID}");
    }

    /// <summary>
    /// Same handshake as Query, for the assembly page and MountedDone.
    /// </summary>
    [RelayCommand]
    async Task Assembly()
    {
        assemblyRun = true;
        MountedDone = string.Empty;
        QuestionDone = string.Empty;
        await Shell.Current.GoToAsync($"AssemblyPage?ObjectID={SelectedCommisionObject?.CommissionObjectID}");
    }

    #region methods
    /// <summary>
    /// Clears the whole cascade and the selected object, then reloads customers unless isLogout is
    /// true; Receive passes true so nothing is reloaded after a database clear. isSettingObject is
    /// reset first because SetCommissionObject calls Refresh while the flag is set, and LoadData
    /// would otherwise return at once.
    /// </summary>
    [RelayCommand]
    public async Task Refresh(bool isLogout = false)
    {
        try
        {
            IsRefreshing = true;
            SelectedCommisionObject = null;
            isSettingObject = false;
            Photos = new();
            SelectedCustomer = null;
            SelectedCommission = null;
            Commissions?.Clear();
            Objects?.Clear();
            Cities?.Clear();
            Addresses?.Clear();
            RefusalItems?.Clear();
            // SelectedCommisionObject was cleared above, so this reload runs on every refresh that
            // is not a logout.
            if ((SelectedCommisionObject == null) && !isLogout)
            {
                await LoadData();
            }
            // Reset so the button texts and IsQuestionEnabled fall back to their no-object state.
            queryCount = 0;
            assemblyCount = 0;
            SelectedIsMounted = null;
            SelectedRefusal = null;

        }
        catch (Exception ex)
        {
            Log.Error(ex, "AddPicture.Refresh");
        }
        finally
        {
            // Raised in finally, so the pickers' enabled state is refreshed even when loading
            // threw.
            OnPropertyChanged("IsCommissionEnabled");
            OnPropertyChanged("IsObjectEnabled");
            OnPropertyChanged("IsCitiesEnabled");
            OnPropertyChanged("IsAddressesEnabled");
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Handles values Shell passes back. After a trip to the assembly or survey page, a non-empty
    /// MountedDone or QuestionDone marks that step done on the selected object and saves it, and
    /// both run flags are cleared. Otherwise a non-empty ObjectID that differs from the current
    /// object is loaded through SetCommissionObject, where "00" leads to a full refresh.
    /// </summary>
    public async Task CheckQuery()
    {
        var bSave = false;

        if ((assemblyRun || queryRun) && SelectedCommisionObject != null)
        {
            if (assemblyRun && !string.IsNullOrEmpty(MountedDone))
            {
                // When the element count was never loaded for this object it is fetched first, so
                // the assembly label reflects the real count; that check may itself save the
                // object.
                if (assemblyCount == 0) await CheckAssemblyAvailable();
                SelectedCommisionObject.MountedDone = true;
                bSave = true;
            }
            if (queryRun && !string.IsNullOrEmpty(QuestionDone)) { SelectedCommisionObject.QuestionDone = true; bSave = true; }
            // Saved once, and only when at least one step changed.
            if (bSave) await _commisionObjectDB.SaveObjectAsync(SelectedCommisionObject);
            assemblyRun = false;
            queryRun = false;
        }
        else
        {
            if (!string.IsNullOrEmpty(ObjectID) && ObjectID != SelectedCommisionObject?.CommissionObjectID)
            {
                await SetCommissionObject(ObjectID);
            }
            else
            {
                // Reached only when ObjectID is empty or equals the current object's ID, so this
                // clears a selected object whose own ID is "00".
                if (SelectedCommisionObject != null && !string.IsNullOrEmpty(ObjectID) && ObjectID == "00")
                {
                    SelectedCommisionObject = null;
                }
            }
        }
        OnPropertyChanged("AssemblyButtonText");
        OnPropertyChanged("AssemblyButtonImage");
        OnPropertyChanged("QuestionButtonImage");
        OnPropertyChanged("QuestionButtonText");
        OnPropertyChanged("IsFinishEnabled");
        OnPropertyChanged("IsQuestionEnabled");
    }

    /// <summary>
    /// Skipped while SetCommissionObject drives the cascade, since that method loads customers and
    /// picks the object's own customer.
    /// </summary>
    public async Task LoadData()
    {
        if (isSettingObject) return;
        await LoadCustomers();
        // A customer is selected automatically only when exactly one exists, or when the customer
        // list sent its id; the id is used once.
        if (Customers.Count == 1)
        {
            SelectedCustomer = Customers[0];
        }
        else
        {
            // Gives null when CustomerID is null or matches no customer, which leaves the rest of
            // the cascade empty.
            SelectedCustomer = Customers.FirstOrDefault(c => c.CustomerID == CustomerID);
        }
        CustomerID = null;
    }

    /// <summary>
    /// Loads the selected customer's commissions and reselects the last one stored under
    /// LAST_CommissionID, with the first commission's ID passed as the default. For example, stored
    /// "K2" with commissions K1 and K2 selects K2, while a stored ID missing from the list selects
    /// the first commission. Only the matched case calls commissionChanged directly, with false so
    /// the restored ID is not written back.
    /// </summary>
    [RelayCommand]
    async Task CustomerChanged()
    {
        if (isSettingObject) return;
        await LoadCommissions();
        if (Commissions?.Count > 0)
        {
            var storedCommissionID = await _settingDB.GetValue("LAST_CommissionID", Commissions[0].CommissionId);
            var fc = Commissions?.Where(c => c.CommissionId == (string)storedCommissionID)?.FirstOrDefault();
            if (fc == null)
            {
                if (Commissions?.Count > 0) SelectedCommission = Commissions[0]; else SelectedCommission = null;
            }
            else
            {
                SelectedCommission = fc;
                await commissionChanged(false);
            }
        }
        else
        {
            // With no commissions the selection is cleared; refusals and cities are not reloaded
            // on this path.
            SelectedCommission = null;
        }
        OnPropertyChanged("IsCommissionEnabled");

    }

    [RelayCommand]
    async Task CommissionChanged()
    {
        await commissionChanged(true);
    }
    /// <summary>
    /// Shared by the command and CustomerChanged. It stores the ID as last used only when the user
    /// picked it, then loads this commission's refusal reasons and cities.
    /// </summary>
    async Task commissionChanged(bool withSaveLastId)
    {
        if (isSettingObject) return;
        if (withSaveLastId && SelectedCommission is not null)
        {
            await _settingDB.SetValue("LAST_CommissionID", SelectedCommission.CommissionId);
        }
        await setRefusals();
        await LoadCities();
        OnPropertyChanged("IsCitiesEnabled");
    }

    /// <summary>
    /// Leaves the previous RefusalItems in place when no commission is selected.
    /// </summary>
    async Task setRefusals()
    {
        if (SelectedCommission != null)
        {
            var ri = await _commisionDB.GetRefusals(SelectedCommission.CommissionId);
            RefusalItems = new(ri);
        }
    }

    /// <summary>
    /// Loads the objects in the chosen city and auto-selects only when exactly one exists; with
    /// zero or several the selection is cleared, so the user must choose.
    /// </summary>
    [RelayCommand]
    async Task CityChanged()
    {
        if (isSettingObject) return;
        await LoadObjects();
        if (Objects?.Count == 1)
        {
            SelectedObject = Objects[0];
        }
        else
        {
            SelectedObject = null;
        }
        OnPropertyChanged("IsObjectEnabled");
    }

    /// <summary>
    /// Same pattern one level down: the addresses for the chosen object are loaded, and one is
    /// selected only when it is the only address.
    /// </summary>
    [RelayCommand]
    async Task ObjectChanged()
    {
        if (isSettingObject) return;
        await LoadAddresses();
        if (Addresses?.Count == 1)
        {
            SelectedAddress = Addresses[0];
        }
        else
        {
            SelectedAddress = null;
        }
        OnPropertyChanged("IsAddressesEnabled");
    }

    /// <summary>
    /// With no customers, asks whether to go to synchronisation, and on yes leaves this page and
    /// opens SyncPage. Customers is still assigned, possibly empty, so bindings receive a non-null
    /// list.
    /// </summary>
    async Task LoadCustomers()
    {
        var customers = await _customerDB.GetItemsAsync();
        if (customers.Count() == 0)
        {
            if (await Application.Current.MainPage.DisplayAlert("Dodawanie zdjęć", $"Brak klientów w bazie{Environment.NewLine}Chcesz przejść do synchronizacji?", "Tak", "Nie"))
            {
                // Awaited in order: this page is left first, then SyncPage is pushed from where
                // that leaves the shell.
                await Shell.Current.GoToAsync("..");
                await Shell.Current.GoToAsync("SyncPage");
            }
        }
        Customers = new(customers);
    }

    /// <summary>
    /// Does nothing without a customer, so Commissions keeps its previous, possibly cleared, items.
    /// </summary>
    async Task LoadCommissions()
    {
        if (SelectedCustomer != null)
        {
            var comms = await _commisionDB.GetItemsAsync(SelectedCustomer.CustomerID);
            Commissions = new(comms);
        }
    }

    /// <summary>
    /// When the first query returns no cities, waits 500 ms and queries once more, then logs
    /// whether the retry found any. Both tries pass a null commission ID when none is selected.
    /// </summary>
    async Task LoadCities()
    {
        var cit = await _commisionObjectDB.GetCities(SelectedCommission?.CommissionId);
        if (cit.Count == 0)
        {
            await Task.Delay(500);
            cit = await _commisionObjectDB.GetCities(SelectedCommission?.CommissionId);
            if (cit.Count > 0)
            {
                Log.Debug("LoadCities delay(500) pomogło");
            }
            else
            {
                Log.Warning("LoadCities delay(500) nie pomogło");
            }
        }

        Cities = new(cit);
    }

    /// <summary>
    /// Objects and addresses are filtered by every selected level above them, and a missing level
    /// is passed as null.
    /// </summary>
    async Task LoadObjects()
    {
        var obj = await _commisionObjectDB.GetObjects(SelectedCommission?.CommissionId, SelectedCity?.City);
        Objects = new(obj);
    }

    async Task LoadAddresses()
    {
        var adr = await _commisionObjectDB.GetAddresses(SelectedCommission?.CommissionId, SelectedCity?.City, SelectedObject?.Object);
        Addresses = new(adr);
    }

    /// <summary>
    /// Selects the commission object with this ID by walking the cascade from the top. It loads
    /// each list and selects the entry matching the object's customer, commission, city, object and
    /// street. When that entry is missing, a one-item list is built from the object's own value;
    /// e.g. city "X" absent from Cities leaves Cities holding only "X". Then it sets the object and
    /// refreshes counts, the mounted and refusal choices and the photos. An ID of "00", or one not
    /// found in the database, falls back to Refresh.
    /// </summary>
    async Task SetCommissionObject(string objectId)
    {
        // Set before the try, so the selection assignments below do not run the Changed commands;
        // finally always clears it, including after the early returns.
        isSettingObject = true;
        try
        {
            // An early return here still runs the finally block and raises all notifications.
            if (SelectedCommisionObject?.CommissionObjectID == objectId) return;
            CommissionObject forwardedCommissionObject;
            if (objectId == "00") forwardedCommissionObject = null;
            else forwardedCommissionObject = await _commisionObjectDB.GetItemAsync(objectId);
            if (forwardedCommissionObject == null)
            {
                // Refresh clears isSettingObject itself before reloading, so its LoadData is not
                // skipped.
                await Refresh();
                return;
            }
            var comm = await _commisionDB.GetItemByIdAsync(forwardedCommissionObject.CommissionId);
            // When the commission is not found, the customer and commission lists are left as they
            // are, and the city lookup below uses whatever commission is currently selected.
            if (comm != null)
            {
                await LoadCustomers();
                if (SelectedCustomer?.CustomerID != comm.CustomerId)
                {
                    SelectedCustomer = Customers.Where(c => c.CustomerID == comm.CustomerId)?.FirstOrDefault();
                }
                await LoadCommissions();
                if (SelectedCommission?.CommissionId != forwardedCommissionObject.CommissionId)
                {
                    var fc = Commissions.Where(c => c.CommissionId == forwardedCommissionObject.CommissionId)?.FirstOrDefault();
                    if (fc == null)
                    {
                        // When the customer's list lacks this commission, the list is replaced by
                        // just this commission so the object's commission can still be shown and
                        // selected.
                        Commissions.Clear();
                        Commissions.Add(comm);
                        SelectedCommission = Commissions[0];
                    }
                    else
                    {
                        SelectedCommission = fc;
                    }
                }

            }
            await LoadCities();
            if (SelectedCity?.City != forwardedCommissionObject.City)
            {
                var c = Cities.Where(c => c.City == forwardedCommissionObject.City)?.FirstOrDefault();
                if (c == null)
                {
                    Cities.Clear();
                    Cities.Add(new() { City = forwardedCommissionObject.City });
                    SelectedCity = Cities[0];
                }
                else
                {
                    SelectedCity = c;
                }
            }

            await LoadObjects();
            if (SelectedObject?.Object != forwardedCommissionObject.Object)
            {
                var o = Objects.Where(o => o.Object == forwardedCommissionObject.Object)?.FirstOrDefault();
                if (o == null)
                {
                    Objects.Clear();
                    Objects.Add(new() { Object = forwardedCommissionObject.Object });
                    SelectedObject = Objects[0];
                }
                else
                {
                    SelectedObject = o;
                }
            }

            await LoadAddresses();
            if (SelectedAddress?.StreetWithNo != forwardedCommissionObject.StreetWithNo)
            {
                var a = Addresses.Where(o => o.StreetWithNo == forwardedCommissionObject.StreetWithNo)?.FirstOrDefault();
                if (a == null)
                {
                    Addresses.Clear();
                    Addresses.Add(new() { StreetWithNo = forwardedCommissionObject.StreetWithNo });
                    SelectedAddress = Addresses[0];
                }
                else
                {
                    SelectedAddress = a;
                }
            }
            // Assigned before the availability checks, because they read its IDs and may set
            // QuestionDone or MountedDone on it.
            SelectedCommisionObject = forwardedCommissionObject;
            await CheckQuestionAvailable();
            await CheckAssemblyAvailable();
            // Restores the object in case it was cleared while the checks above were awaited.
            if (SelectedCommisionObject == null) SelectedCommisionObject = forwardedCommissionObject;
            // Picks the matching mounted choice, or null when the status is neither 1 nor 2.
            SelectedIsMounted = IsMounted.Where(o => o.Value == SelectedCommisionObject.IsMountedStatus)?.FirstOrDefault();
            // commissionChanged is skipped while the flag is set, so this commission's refusals
            // are loaded here.
            await setRefusals();
            // Null when RefusalID matches no reason of this commission.
            SelectedRefusal = RefusalItems?.Where(o => o.RefusalID == SelectedCommisionObject.RefusalID)?.FirstOrDefault();
            // Loads the photos the database returns as done for this object, the same list Finish
            // later checks.
            Photos = await _commisionObjectDB.GetPhotosDone(SelectedCommisionObject.CommissionObjectID);

        }
        catch (Exception ex)
        {
            Log.Error(ex, "SetCommissionObjectByID");
        }
        finally
        {
            // Raised here because the object was changed member by member, and these flags depend
            // on those members.
            OnPropertyChanged("IsPhotoEnabled");
            OnPropertyChanged("IsQuestionEnabled");
            OnPropertyChanged("QuestionButtonText");
            OnPropertyChanged("IsObjectSelected");
            OnPropertyChanged("AssemblyButtonImage");
            OnPropertyChanged("QuestionButtonImage");
            OnPropertyChanged("SelectPictureTitle");
            OnPropertyChanged("IsFinishEnabled");
            OnPropertyChanged("IsCommissionEnabled");
            OnPropertyChanged("IsCitiesEnabled");
            OnPropertyChanged("IsObjectEnabled");
            OnPropertyChanged("IsAddressesEnabled");
            isSettingObject = false;
        }

    }

    /// <summary>
    /// With no address, everything tied to the object is cleared. Otherwise the object is looked up
    /// by commission, city, object, street and code, unless the current one already matches.
    /// Setting ObjectID to empty makes a later CheckQuery take no action on it, and a failed lookup
    /// triggers the same reset below.
    /// </summary>
    [RelayCommand]
    async Task AddressChanged()
    {
        try
        {
            if (SelectedAddress == null)
            {
                SelectedCommisionObject = null;
                queryCount = 0;
                ObjectID = "";
                SelectedIsMounted = null;
                SelectedRefusal = null;

                Photos = new();
            }
            else
            {

                // Skipped when the selected object already matches ObjectID and this address. This
                // keeps the object chosen by SetCommissionObject instead of looking it up again.
                if (SelectedCommisionObject?.CommissionObjectID != ObjectID || SelectedCommisionObject?.StreetWithNo != SelectedAddress.StreetWithNo || SelectedCommisionObject?.Code != SelectedAddress.Code)
                {
                    // Any level above may be unselected, in which case null is passed for that
                    // key.
                    SelectedCommisionObject = await _commisionObjectDB.GetItemByAddress(SelectedCommission?.CommissionId, SelectedCity?.City, SelectedObject?.Object, SelectedAddress?.StreetWithNo, SelectedAddress?.Code);
                }
            }
            if (SelectedCommisionObject == null)
            {
                Photos = new();
                queryCount = 0;
                ObjectID = "";
                SelectedIsMounted = null;
                SelectedRefusal = null;
            }
            else
            {
                // Both checks can mark their step done and save the object when there is nothing
                // to do for it.
                await CheckQuestionAvailable();
                await CheckAssemblyAvailable();

                SelectedIsMounted = IsMounted.Where(o => o.Value == SelectedCommisionObject.IsMountedStatus)?.FirstOrDefault();
                SelectedRefusal = RefusalItems.Where(o => o.RefusalID == SelectedCommisionObject.RefusalID)?.FirstOrDefault();

                Photos = await _commisionObjectDB.GetPhotosDone(SelectedCommisionObject.CommissionObjectID);
            }
            OnPropertyChanged("IsPhotoEnabled");
            OnPropertyChanged("IsQuestionEnabled");
            OnPropertyChanged("QuestionButtonText");
            OnPropertyChanged("IsObjectSelected");
            OnPropertyChanged("AssemblyButtonImage");
            OnPropertyChanged("QuestionButtonImage");
            OnPropertyChanged("SelectPictureTitle");
            OnPropertyChanged("IsFinishEnabled");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "AddressChanged");
        }
        // Logged outside the try, so the final selection is recorded even after an error.
        if (SelectedCommisionObject?.CommissionObjectID is not null)
        {
            Log.Debug("[AddPicture] CommisionObject set {CommissionObjectID}", SelectedCommisionObject?.CommissionObjectID);
        }
    }

    /// <summary>
    /// Counts the survey questions for the object and its commission. With none, QuestionDone is
    /// set and saved, so IsFinishEnabled and Finish do not wait for a survey that cannot be filled.
    /// Errors, including a missing object, are logged, and the counts keep their previous values.
    /// </summary>
    async Task CheckQuestionAvailable()
    {
        try
        {
            var questions = await _questionDB.GetItemsAsync(SelectedCommisionObject.CommissionObjectID, SelectedCommisionObject.CommissionId);
            queryCount = questions.Count;
            if (queryCount == 0) { SelectedCommisionObject.QuestionDone = true; await _commisionObjectDB.SaveObjectAsync(SelectedCommisionObject); }

        }
        catch (Exception ex)
        {
            Log.Error(ex, "CheckQuestionAvailable");
        }
        finally
        {
            OnPropertyChanged("IsQuestionEnabled");
            OnPropertyChanged("QuestionButtonText");
            OnPropertyChanged("QuestionButtonImage");
        }
    }

    /// <summary>
    /// Same rule for elements to mount: zero elements sets MountedDone and saves. It also raises
    /// the survey properties, since both checks feed QuestionButtonText and IsQuestionEnabled.
    /// </summary>
    async Task CheckAssemblyAvailable()
    {
        try
        {
            var elements = await _elementDB.GetItemsAsync(SelectedCommisionObject.CommissionObjectID);
            assemblyCount = elements.Count;
            if (assemblyCount == 0) { SelectedCommisionObject.MountedDone = true; await _commisionObjectDB.SaveObjectAsync(SelectedCommisionObject); }

        }
        catch (Exception ex)
        {
            Log.Error(ex, "CheckAssemblyAvailable");
        }
        finally
        {
            OnPropertyChanged("IsQuestionEnabled");
            OnPropertyChanged("QuestionButtonText");
            OnPropertyChanged("QuestionButtonImage");
            OnPropertyChanged("AssemblyButtonText");
            OnPropertyChanged("AssemblyButtonImage");
        }
    }

    /// <summary>
    /// Copies up to 10 images picked from the gallery into the app data folder. Each one is stored
    /// as a PhotoCollection marked ToSend, with its bytes in Base64, and added to Photos and the
    /// database. Startup.DoNotCheckMail stays true for the whole operation: it is reset by hand on
    /// the permission path and in finally otherwise.
    /// </summary>
    [RelayCommand]
    async Task GetPhoto()
    {
        Startup.DoNotCheckMail = true;
        var objectID = SelectedCommisionObject.CommissionObjectID;
        Log.Information("[AddPicture] GetPhoto {objectID}", objectID);
        if (await Permissions.RequestAsync<Permissions.Photos>() != PermissionStatus.Granted)
        {
            Log.Warning("[AddPicture.GetPhoto.{objectID}] Permissions Camera not granted", objectID);
            await Shell.Current.DisplayAlert("Dodaj zdjęcie z galerii", "Brak uprawnień do zdjęć", "OK");
            Startup.DoNotCheckMail = false;
            return;
        }

        try
        {
            var results = await NativeMedia.MediaGallery.PickAsync(new NativeMedia.MediaPickRequest(10, NativeMedia.MediaFileType.Image) { Title = "Wybierz zdjęcia" });
            // Cancelling yields no files and returns here; finally still resets the flag.
            if (results?.Files == null) return;
            foreach (var file in results.Files)
            {
                // Names follow USERID_COMMISSIONID_OBJECTID_yyyy-MM-dd_HHmmss plus the picked
                // file's extension. Images picked together usually fall in the same second, so the
                // name is passed through Settings.GetUniqueFileName for the app data folder.
                var fileName = $"{Settings.CurrentUser.UserID.ToUpper()}_{SelectedCommisionObject.CommissionId}_{objectID}_{DateTime.Now.ToString("yyyy-MM-dd_HHmmss")}{file.Extension}";
                fileName = Settings.GetUniqueFileName(FileSystem.AppDataDirectory, fileName);
                var newFile = Path.Combine(FileSystem.AppDataDirectory, fileName);
                using (var stream = await file.OpenReadAsync())
                    using (var fs = File.Create(newFile))
                        await stream.CopyToAsync(fs);
                // Only a copy that exists on disk is recorded. Otherwise the user is alerted,
                // SendFile uploads the database and logs for diagnosis, and the loop moves on to
                // the next file.
                if (File.Exists(newFile))
                {
                    PhotoCollection dbPhoto = new PhotoCollection();
                    dbPhoto.ID = Guid.NewGuid().ToString();
                    dbPhoto.CommissionObjectID = SelectedCommisionObject.CommissionObjectID;
                    dbPhoto.FullPath = newFile;
                    dbPhoto.FileName = fileName;
                    // Gallery photos keep no original path, unlike camera photos.
                    dbPhoto.FullPathOri = null;
                    dbPhoto.Done = true;
                    dbPhoto.Status = "ToSend";
                    byte[] image = File.ReadAllBytes(newFile);
                    dbPhoto.Img = Convert.ToBase64String(image);
                    // Added to the in-memory list and then to the database; the title count is
                    // refreshed once after the loop.
                    Photos.Add(dbPhoto);
                    await _commisionObjectDB.AddPhoto(dbPhoto);
                }
                else
                {
                    await Shell.Current.DisplayAlert("Dodaj zdjęcie z galerii", "Nie udało się zachować zdjęcia\r\n" + fileName, "OK");
                    Log.Warning("[AddPicture.GetPhoto.{objectID}] brak pliku\r\n{newFile}\r\nnie dodaje tego pliku do bazy", objectID, newFile);
                    await SendFile();
                }
            }
            OnPropertyChanged("SelectPictureTitle");

        }
        catch (Exception ex)
        {
            Log.Error(ex, "[AddPicture.GetPhoto.{objectID}]", objectID);
            return;
        }
        finally
        {
            Startup.DoNotCheckMail = false;
        }
    }

    /// <summary>
    /// Captures a photo, resizes and rotates it, optionally saves it to the device gallery, writes
    /// it to the app data folder and records it the same way as GetPhoto. Target width and height
    /// default to 999 when unset, and the original camera file is kept by path and also copied into
    /// app data.
    /// </summary>
    [RelayCommand]
    async Task TakePhoto()
    {
        Startup.DoNotCheckMail = true;
        var objectID = SelectedCommisionObject.CommissionObjectID;
        Log.Information("[AddPicture] TakePhoto {objectID}", objectID);
        if (await Permissions.RequestAsync<Permissions.Camera>() != PermissionStatus.Granted)
        {
            Log.Warning("[AddPicture.TakePhoto.{objectID}] Permissions Camera not granted", objectID);
            await Shell.Current.DisplayAlert("Dodaj zdjęcie", "Brak uprawnień Kamera", "OK");
            Startup.DoNotCheckMail = false;
            return;
        }
        // On Android with a major version above 12 the storage permissions are not requested at
        // all. Elsewhere both read and write are requested, and only a refused write stops the
        // capture.
        if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major > 12)
        {
            Log.Debug("[AddPicture.TakePhoto.{objectID}] Permissions StorageWrite nie sprawdzam AndroidVersion = {AndroidVersion}", DeviceInfo.VersionString);
        }
        else
        {
            await Permissions.RequestAsync<Permissions.StorageRead>();
            if (await Permissions.RequestAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
            {
                Log.Warning("[AddPicture.TakePhoto.{objectID}] Permissions StorageWrite not granted", objectID);
                await Shell.Current.DisplayAlert("Dodaj zdjęcie", "Brak uprawnień zapis", "OK");
                Startup.DoNotCheckMail = false;
                return;
            }
        }
        Log.Debug("[AddPicture.TakePhoto.{objectID}] uprawnienia wydają się być OK", objectID);

        FileResult file = null;
        try
        {
            var destWidth = await _settingDB.GetValue("PHOTO_TARGET_WIDTH", 999);
            var destHeight = await _settingDB.GetValue("PHOTO_TARGET_HEIGHT", 999);
            var gallerySave = await _settingDB.GetValue("PHOTO_GALLERY_SAVE", true);
            var bSetLocation = await _settingDB.GetValue("PHOTO_SET_LOCATION", false);

            var fileName = "";
            var fileNameOri = "";
            var newFileOri = "";
            var fileNameMedia = "";
            var newFile = "";
            byte[] imageOriginal = null;
            Log.Debug("[AddPicture.TakePhoto.{objectID}] Otwieram kamerę", objectID);
            // Null when the user cancels the camera; that case is only logged and nothing is
            // saved.
            file = await MediaPicker.CapturePhotoAsync();
            if (file != null)
            {
                Log.Debug("[AddPicture.TakePhoto.{objectID}] kamera zwróciła {file}", objectID, file.FileName);
                fileNameOri = file.FullPath;
                // The copy of the original keeps the camera's own file name, while the processed
                // file gets the timestamped name below.
                newFileOri = Path.Combine(FileSystem.AppDataDirectory, Path.GetFileName(fileNameOri));
                fileName = Settings.CurrentUser.UserID.ToUpper() + "_" + SelectedCommisionObject.CommissionId + "_" + objectID + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + Path.GetExtension(file.FileName);
                // The gallery name has no timestamp, so gallery copies of several photos of one
                // object share the same base name.
                fileNameMedia = Settings.CurrentUser.UserID.ToUpper() + "_" + SelectedCommisionObject.CommissionId + "_" + objectID + Path.GetExtension(file.FileName);
                fileName = Settings.GetUniqueFileName(FileSystem.AppDataDirectory, fileName);
                newFile = Path.Combine(FileSystem.AppDataDirectory, fileName);
                Log.Debug("[AddPicture.TakePhoto.{objectID}] ustawiam plik docelowy na {newFile}", objectID, newFile);
                if (File.Exists(fileNameOri))
                {
                    try
                    {
                        // A failed copy, for example when that name already exists in app data, is
                        // logged, and processing goes on from the camera file itself.
                        File.Copy(fileNameOri, newFileOri);
                    }
                    catch(Exception ex)
                    {
                        Log.Error("[AddPicture.TakePhoto.{objectID}] błąd kopiowania pliku originanego do cashe aplikacji", objectID, ex);
                    }
                    // EXIF is read from the camera file. If that fails, the image is not
                    // processed, no resized file is written and the existence check further down
                    // reports the photo as not saved.
                    ImageFile exifOri = null;
                    try
                    {
                        exifOri = ImageFile.FromFile(file.FullPath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("[AddPicture.TakePhoto.{objectID}] błąd otwarcia pliku przez ImageFile", objectID, ex);
                    }
                    if (exifOri != null)
                    {
                        using var stream = await file.OpenReadAsync();
                        using (var ms = new MemoryStream())
                        {
                            await stream.CopyToAsync(ms);
                            imageOriginal = ms.ToArray();
                            // Resizes first, then rotates the smaller image: RightTop gets 90
                            // degrees and LeftBottom 270, after which the in-memory EXIF
                            // orientation is reset to TopLeft. Other orientations are left
                            // unrotated.
                            byte[] resizedImage = _imageResize.ResizeImage(imageOriginal, (int)destWidth, (int)destHeight);
                            var orientation = exifOri.Properties.Get<ExifEnumProperty<Orientation>>(ExifTag.Orientation);
                            if (orientation?.Value == Orientation.RightTop)
                            {
                                resizedImage = _imageResize.Rotate(resizedImage, 90);
                                exifOri.Properties.Set(ExifTag.Orientation, Orientation.TopLeft);
                            }
                            if (orientation?.Value == Orientation.LeftBottom)
                            {
                                resizedImage = _imageResize.Rotate(resizedImage, 270);
                                exifOri.Properties.Set(ExifTag.Orientation, Orientation.TopLeft);
                            }
                            // The gallery receives the resized and rotated bytes, not the
                            // original.
                            if ((bool)gallerySave)
                            {
                                await NativeMedia.MediaGallery.SaveAsync(NativeMedia.MediaFileType.Image, resizedImage, fileNameMedia);
                                Log.Debug("[AddPicture.TakePhoto.{objectID}] zapisany plik w galerii {fileNameMedia}", objectID, fileNameMedia);
                            }
                            // Written only after resizing and rotation, so the stored file and its
                            // Base64 copy hold the processed image.
                            File.WriteAllBytes(newFile, resizedImage);
                            Log.Debug("[AddPicture.TakePhoto.{objectID}] zapisany plik {newFile}", objectID, newFile);
                            bSetLocation = false;
                            Log.Debug("[AddPicture.TakePhoto.{objectID}] setLocation wyłączone na stałe", objectID);
                            if ((bool)bSetLocation)
                            {
                                var image = ImageFile.FromFile(newFile);
                                string tryResult = "";
                                if (image is not null)
                                {
                                    try
                                    {
                                        var loc = exifOri.Properties.Get<GPSLatitudeLongitude>(ExifTag.GPSLatitude);
                                        image.Properties.Set(loc);
                                        loc = exifOri.Properties.Get<GPSLatitudeLongitude>(ExifTag.GPSLongitude);
                                        image.Properties.Set(loc);
                                    }
                                    catch (Exception ex)
                                    {
                                        tryResult = ex.Message;
                                        Log.Error("[AddPicture.TakePhoto." + objectID + "] EXIF lokalizacja " + ex.Message, objectID, ex);
                                    }
                                    Log.Debug("[AddPicture.TakePhoto.{objectID}] EXIF ustawiona lokalizacja", objectID);
                                    foreach (var prop in exifOri.Properties)
                                    {
                                        try
                                        {
                                            image.Properties.Set(prop);
                                        }
                                        catch (Exception ex)
                                        {
                                            tryResult += $"{prop.Tag} {ex.Message}" + "\r\n";
                                        }
                                    }

                                }
                                if (!string.IsNullOrEmpty(tryResult)) Log.Warning("[AddPicture.TakePhoto.{objectID}] EXIF przepisywanie\r\n{tryResult}", objectID, tryResult);
                                try
                                {
                                    await image.SaveAsync(newFile);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("[AddPicture.TakePhoto.{objectID}] EXIF save error", objectID, ex);
                                }
                                if (!string.IsNullOrEmpty(Settings.LocationName))
                                {
                                    Log.Information("[AddPicture.TakePhoto.{objectID}] {fileName} location {loc}", objectID, fileName, Settings.LocationName);

                                }
                                else
                                {
                                    Log.Warning("[AddPicture.TakePhoto.{objectID}] {fileName} location problem", objectID, fileName);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // When the camera path does not exist nothing is written, and the missing-file
                    // branch below runs.
                    Log.Warning("[AddPicture.TakePhoto.{objectID}] brak pliku zwróconego przez aparat\r\n{fileNameOri}", objectID, fileNameOri);
                }

                // Recorded the same way as in GetPhoto, except that FullPathOri keeps the camera's
                // original path.
                if (File.Exists(newFile))
                {
                    PhotoCollection dbPhoto = new PhotoCollection();
                    dbPhoto.ID = Guid.NewGuid().ToString();
                    dbPhoto.CommissionObjectID = SelectedCommisionObject.CommissionObjectID;
                    dbPhoto.FullPath = newFile;
                    dbPhoto.FileName = fileName;
                    dbPhoto.FullPathOri = fileNameOri;
                    dbPhoto.Done = true;
                    dbPhoto.Status = "ToSend";
                    byte[] image = File.ReadAllBytes(newFile);
                    dbPhoto.Img = Convert.ToBase64String(image);
                    Photos.Add(dbPhoto);
                    await _commisionObjectDB.AddPhoto(dbPhoto);
                }
                else
                {
                    await Shell.Current.DisplayAlert("Dodaj zdjęcie", "Nie udało się zachować zdjęcia\r\n" + fileName, "OK");
                    Log.Warning("[AddPicture.TakePhoto.{objectID}] brak pliku\r\n{newFile}\r\nnie dodaje tego pliku do bazy", objectID, newFile);
                    // SendFile is awaited inside the try, so its own errors are caught there and
                    // never reach the handlers below.
                    await SendFile();
                }
            }
            else
            {
                Log.Information("[AddPicture.TakePhoto.{objectID}] kamera zwróciła null", objectID);
            }
            // Raised on both the saved and the cancelled path, since Photos does not notify on
            // Add.
            OnPropertyChanged("SelectPictureTitle");
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            // Feature is not supported on the device
            Log.Warning("[AddPicture.TakePhoto.{objectID}] is not supported on the device {EX}", objectID, fnsEx);
            await Shell.Current.DisplayAlert("Dodaj zdjęcie", "Funkcja nie wspierana na tym urządzeniu", "OK");
        }
        catch (PermissionException)
        {
            // Permissions not granted
            Log.Warning("[AddPicture.TakePhoto.{objectID}] Permissions not granted", objectID);
            await Shell.Current.DisplayAlert("Dodaj zdjęcie", "Brak uprawnień", "OK");
        }
        catch (Exception ex)
        {
            // The captured file path is logged when known; file is still null if the camera call
            // itself threw.
            Log.Error(ex, "[AddPicture.TakePhoto.{objectID}] {FilePath}", objectID, file?.FullPath);
            await Shell.Current.DisplayAlert("Dodaj zdjęcie", "Wystąpił nieoczekiwany błąd\r\nUruchom aplikacje ponownie.", "OK");
            return;
        }
        finally
        {
            Startup.DoNotCheckMail = false;
        }
    }


    /// <summary>
    /// Saves the remarks typed into the object's fields; with no object selected nothing happens.
    /// </summary>
    [RelayCommand]
    async Task RemarkCompleted()
    {
        if (SelectedCommisionObject != null)
        {
            await _commisionObjectDB.SaveObjectAsync(SelectedCommisionObject);
        }
        
    }

    /// <summary>
    /// Closes the selected object after status-specific checks. Mounted (1) needs assembly done,
    /// survey done and at least one photo. Not mounted (2) needs a set refusal, remarks when
    /// required, and a photo. In both cases photos whose files are gone are marked not done, the
    /// list is reloaded from done photos, and an empty result stops with an alert. After the user
    /// confirms, the object gets the current time, status 4 and IsDone, is saved and the page is
    /// left; any other status skips the checks and only asks for confirmation.
    /// </summary>
    [RelayCommand]
    async Task Finish()
    {
        if (SelectedCommisionObject != null && SelectedCommisionObject.IsMountedStatus == 1)
        {
            Log.Information("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " " + SelectedCommisionObject.City + " " + SelectedCommisionObject.StreetWithNo);
            if (!SelectedCommisionObject.MountedDone)
            {
                Log.Warning("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " brak montażu");
                await Shell.Current.DisplayAlert("Zakończenie", "Zakończ montaż", "OK");
                return;
            }
            if (!SelectedCommisionObject.QuestionDone)
            {
                Log.Warning("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " brak ankiety");
                await Shell.Current.DisplayAlert("Zakończenie", "Zakończ ankietę", "OK");
                return;
            }
            if (Photos.Count == 0)
            {
                Log.Warning("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " brak zdjęć");
                await Shell.Current.DisplayAlert("Zakończenie", "Dodaj zdjęcie", "OK");
                return;
            }
            foreach (var photo in Photos)
            {
                // A photo whose file is missing is saved as not done with status Lack, so the
                // reload below drops it; e.g. 3 photos with 1 missing file leave 2.
                if (!File.Exists(photo.FullPath))
                {
                    Log.Warning("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " brak zdjęcia " + photo.FileName);
                    photo.Done = false;
                    photo.Status = "Lack";
                    await _commisionObjectDB.AddPhoto(photo);
                }
            }
            Log.Debug($"[Zakończ] {SelectedCommisionObject.CommissionObjectID} zdjęć {Photos.Count}");
            // Photos[0] exists because the empty case returned above; it supplies the object ID
            // for the reload.
            Photos = await _commisionObjectDB.GetPhotosDone(Photos[0].CommissionObjectID);
            if (Photos.Count == 0)
            {
                await Shell.Current.DisplayAlert("Zakończenie", "Wystąpił problem z odczytem zdjęć\r\nspróbuj zrestartować aplikację\r\ni dodać zdjęcia ponownie", "OK");
                OnPropertyChanged("SelectPictureTitle");
                OnPropertyChanged("IsFinishEnabled");
                return;
            }
        }
        if (SelectedCommisionObject != null && SelectedCommisionObject.IsMountedStatus == 2)
        {
            if (SelectedCommisionObject.RefusalStatus == 0)
            {
                Log.Warning("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " brak ustawionej odmowy");
                await Shell.Current.DisplayAlert("Zakończenie", "Ustaw powód odmowy", "OK");
                return;
            }
            // Remarks are required when RefusalStatus is 3 or the chosen refusal asks for a comment.
            if ((SelectedCommisionObject.RefusalStatus == 3 || SelectedRefusal?.AddComment == true) && String.IsNullOrWhiteSpace(SelectedCommisionObject.RefusalRemarks))
            {
                Log.Warning("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " brak odmowy");
                await Shell.Current.DisplayAlert("Zakończenie", "Podaj powód odmowy w polu tekstowym", "OK");
                return;
            }
            if (Photos.Count == 0)
            {
                Log.Warning("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " brak zdjęć");
                await Shell.Current.DisplayAlert("Zakończenie", "Dodaj zdjęcie", "OK");
                return;
            }
            foreach (var photo in Photos)
            {
                if (!File.Exists(photo.FullPath))
                {
                    photo.Done = false;
                    // Same handling as the mounted case, but missing photos get the status
                    // NotExists.
                    photo.Status = "NotExists";
                    await _commisionObjectDB.AddPhoto(photo);
                }
            }
            Photos = await _commisionObjectDB.GetPhotosDone(Photos[0].CommissionObjectID);
            if (Photos.Count == 0)
            {
                await Shell.Current.DisplayAlert("Zakończenie", "Wystąpił problem z odczytem zdjęć\r\nspróbuj zrestartować aplikację\r\ni dodać zdjęcia ponownie", "OK");
                OnPropertyChanged("SelectPictureTitle");
                OnPropertyChanged("IsFinishEnabled");
                return;
            }
        }
        // Confirmation comes last, after every check has passed; declining leaves the object
        // unchanged.
        if (!await Shell.Current.DisplayAlert("Zakończenie", "Zakończyć obiekt?", "Tak", "Nie"))
        {
            Log.Debug("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " użytkownik zrezygnował z zakończenia");
            return;
        }
        SelectedCommisionObject.OccurredDate = DateTime.Now;
        // The three completion fields are set together and written in a single save.
        SelectedCommisionObject.Status = 4;
        SelectedCommisionObject.IsDone = true;
        await _commisionObjectDB.SaveObjectAsync(SelectedCommisionObject);
        Log.Information("[Zakończ] " + SelectedCommisionObject.CommissionObjectID + " zakończony i zapisany");

        // The page is left only after the save has completed.
        await Shell.Current.GoToAsync("..");
    }


    /// <summary>
    /// Packs a diagnostic bundle: a copy of the current database (test or production, chosen by
    /// Settings.Production) and every .log file from the local application data folder. They go
    /// into a folder named with the user ID, TEST or PROD and a minute timestamp, which is zipped
    /// and sent Base64-encoded with file type Logs. The folder and zip are deleted only after a
    /// successful send, and any exception is logged before the current result is returned.
    /// </summary>
    async Task<bool> SendFile()
    {
        var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var tempPath = Path.Combine(appDataFolder, Settings.CurrentUser.UserID + "_" + (Settings.Production == EnumProd.Przodek ? "TEST" : "PROD") + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmm"));
        var zipFilePath = tempPath + ".zip";
        var sentResult = false;
        try
        {
            Directory.CreateDirectory(tempPath);
            if (Settings.Production == EnumProd.Przodek)
            {
                File.Copy(Settings.TestDatabasePath, Path.Combine(tempPath, Settings.TestDatabaseFilename));
            }
            else
            {
                File.Copy(Settings.DatabasePath, Path.Combine(tempPath, Settings.DatabaseFilename));
            }

            DirectoryInfo di = new DirectoryInfo(FileSystem.AppDataDirectory);

            // The app's .jpg files are only listed in the log and not packed, so the bundle shows
            // which photos existed at that moment.
            var images = di.GetFiles("*.jpg").OrderByDescending(fi => fi.CreationTime).ToList();
            Log.Debug("[SendFile] sprawdzam zawartość {AppDataDirectory} [{Count}]", FileSystem.AppDataDirectory, images.Count);
            foreach (var image in images)
            {
                Log.Debug("[SendFile] {fileName}", image.Name);
            }
            // Marks the end of the log content that the copied log files are meant to include.
            Log.Information("[SendFile] ostatni wpis przed wysyłką logu");

            di = new DirectoryInfo(appDataFolder);
            var logs = di.GetFiles("*.log").OrderByDescending(fi => fi.CreationTime).ToList();
            foreach (var log in logs)
            {
                File.Copy(log.FullName, Path.Combine(tempPath, log.Name));
            }
            // The zip path is a sibling of the folder, not inside it, so the archive does not try
            // to include itself.
            ZipFile.CreateFromDirectory(tempPath, zipFilePath);
            SendFileRequest request = new SendFileRequest();
            byte[] zipContent = File.ReadAllBytes(zipFilePath);
            request.Img = Convert.ToBase64String(zipContent);
            request.FileName = Path.GetFileName(zipFilePath);
            request.UserID = Settings.CurrentUser.UserID;
            request.FileType = "Logs";
            request.Problem = "Problem z dodaniem zdjęcia";
            sentResult = await _servicesClient.SendFile(request);
            // If the deletion throws after a successful send, the catch still returns true,
            // because sentResult was already set.
            if (sentResult)
            {
                Directory.Delete(tempPath, true);
                File.Delete(zipFilePath);
            }
            return sentResult;
        }
        catch (Exception e)
        {
            Log.Error(e, "Błąd {Method} Produkcja = {Production}", nameof(SendFile), Settings.Production);
            return sentResult;
        }
    }

    /// <summary>
    /// Handles the database-cleared message on the main thread, since Refresh changes bound
    /// properties. Passing true clears the whole selection without reloading customers after the
    /// clear.
    /// </summary>
    public void Receive(ClearedDatabaseMessage message)
    {
        Log.Information("[AddPictureViewModel] odebrano wiadomość " + message.Value);
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Refresh(true);
        });
    }

    #endregion
}
