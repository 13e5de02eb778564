/*
 * Handles sign-in for the app. LoginAlready restores the first stored user at start-up. It flags a
 * fresh login when the token is empty or the last login is older than two hours, then silently
 * re-logs, pulls settings and navigates to the main page. Login checks the typed credentials and
 * uses LoginSilent. LoginSilent calls the service and, on success, records the user in Settings,
 * initialises the app database, checks messages, stores the user and saves settings. Shared state
 * lives in the static Settings: CurrentUser, LoginRequired, ReLogin and Production, which
 * FindObjectViewModel also reads. FactoryReset puts the production setting back to 1 and
 * reinitialises the database.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Essentials;
using selrorex.Code;
using selrorex.Models;
using selrorex.Services;
using selrorex.Views;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using selrorex.Messages;
using Serilog;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.CommunityToolkit.Extensions;

namespace selrorex.ViewModels
{
    public partial class LoginViewModel : BaseViewModelGen
    {
        
       

        [ObservableProperty]
        string username;

        [ObservableProperty]
        string password;

        bool LoginTest;
        IUserLoginDataBase _db;
        private readonly IServicesClient _servicesClient;
        private readonly ISettingDatabase _settingDb;
        private readonly ISqLiteDatabase _appDb;

        public LoginViewModel(
            
           IUserLoginDataBase db, 
            IServicesClient servicesClient,
            ISettingDatabase settingDatabase,
            ISqLiteDatabase appDb)
        {
            Log.Information("Logowanie rozpoczęte");
            
            // The login fields start with the default values of a new UserLogin.
            UserLogin user = new UserLogin();
            Username = user.UserID;
            Password = user.Password;
            _db = db;
            _servicesClient = servicesClient;
            _appDb = appDb;
            _settingDb = settingDatabase;

        }
        /// <summary>
        /// True exactly when Settings.Production is Przodek; clearing it writes 1. The change
        /// notification refreshes bindings after the setting is written.
        /// </summary>
        public bool IsTest
        {
            get
            {
                if(Settings.Production == EnumProd.Przodek) return true;
                else return false;
            }
            set
            {
                if (value)
                {
                    Settings.Production = EnumProd.Przodek;
                }
                else
                {
                    Settings.Production = 1;
                }
                OnPropertyChanged(nameof(IsTest));

            }
        }
        /// <summary>
        /// Returns false when the login page should stay: no stored user, or a forced re-login.
        /// Otherwise it returns true, and it also returns true after an exception is caught and
        /// logged.
        /// </summary>
        public async Task<bool> LoginAlready()
        {
            IsBusy = true;
            // A missing internet connection only shows a warning; the flow continues.
            if(Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                IsBusy = false;
                await Shell.Current.DisplayAlert("Uwaga!", "Brak połączenia z internetem", "OK");
                Log.Warning("[LoginAlready] Brak połączenia z internetem");
            }
            // Set again because the alert path above cleared it.
            IsBusy = true;
            try
            {
                if (LoginTest) return false;

                var users = await _db.GetUsersAsync();
                // Only the first stored user is used.
                if (users.Count == 0)
                {
                    return false;
                }
                // A forced re-login pre-fills the user name, refreshes IsTest and stops here
                // without restoring the session.
                if (Settings.ReLogin)
                {
                    Username = users[0].UserID;
                    OnPropertyChanged(nameof(IsTest));
                    return false;
                }
                if (string.IsNullOrEmpty(users[0].Token))
                {
                    Username = users[0].UserID;
                    Settings.LoginRequired = true;
                }
                // Example: LastLogin 09:00 UTC and now 11:30 UTC give a threshold of 09:30; 09:00
                // is earlier, so a login is required.
                if (DateTimeOffset.Compare(users[0].LastLogin, DateTimeOffset.UtcNow.AddHours(-2)) < 0)
                {
                    Settings.LoginRequired = true;
                }
                Settings.CurrentUser = users[0];
                // CurrentUser and Production are restored before InitDB and CheckMessages run.
                Settings.Production = users[0].Production;
                await _appDb.InitDB();

                await Startup.CheckMessages();

                if (Settings.LoginRequired)
                {
                    Log.Debug("LoginRequired -> LoginSilent");
                    // Runs LoginSilent on the thread pool and awaits it; its result is not
                    // checked, so navigation happens whether or not it succeeded.
                    await Task.Run(async () => await LoginSilent(Settings.CurrentUser));
                }
               
                var settings = await _servicesClient.GetSettings();
                if (settings != null) await _settingDb.AddItemsAsync(settings);
                // The double-slash route makes the main page an absolute navigation target.
                await Shell.Current.GoToAsync($"//{nameof(MainPage)}");
            }
            catch (Exception e)
            {
                Log.Error(e, "LoginPage.Error");
            }
            finally 
            { 
                IsBusy = false; 
            }
          
            return true;
           
        }
        
        [RelayCommand]
        async void Login()
        {
               
            IsBusy = true;
            // Empty credentials are rejected before any service call.
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                await Shell.Current.DisplayAlert("Logowanie", "Brak użytkownika lub hasła", "OK");
                IsBusy = false;
                return;
            }
            UserLogin user = new UserLogin
            {
                UserID = Username,
                Password = Password
            };
            var loginOk = false;
            try
            {
                // An exception from the service is logged and treated as a failed login.
                loginOk = await LoginSilent(user);
            }
            catch (Exception e)
            {
                Log.Error(e, "LoginPage.Login");
            }
            IsBusy = false;
            if (loginOk)
            {
                Settings.ReLogin = false;
                // The password is cleared from the bound field once the login succeeds.
                Password = string.Empty;
                await Shell.Current.GoToAsync($"///{nameof(MainPage)}");
            }
            else
            {
                Log.Warning("Błędny login lub hasło {USER}",Username);
                await Shell.Current.DisplayAlert("Logowanie", "Błędny login lub hasło", "ok");
            }


        }
        /// <summary>
        /// The returned user gets the current time, the credentials passed in and the current
        /// Production before being stored. LoginAlready later uses LastLogin for its two-hour check
        /// and Production to restore the setting. The result is marked true before InitDB and
        /// CheckMessages run, and a failed save is only logged.
        /// </summary>
        public async Task<bool> LoginSilent(UserLogin user)
        {
            bool lReturn = false;
            UserLogin responseUser = await _servicesClient.login(user);

            if (responseUser != null)
            {
                responseUser.LastLogin = DateTimeOffset.Now;
                responseUser.UserID = user.UserID;
                responseUser.Password = user.Password;
                responseUser.Production = Settings.Production;
                Settings.CurrentUser = responseUser;
                Settings.LoginRequired = false;
                lReturn = true;
                await _appDb.InitDB();
                await Startup.CheckMessages();
                if (await _db.SaveAsync(responseUser) == 0)
                {
                    Log.Debug("[{Method}] zapis logowania usera do bazy nieudany", nameof(LoginSilent));
                }
                Log.Information("[{Method}] OK for {USER}", nameof(LoginSilent), user.UserID);
                Settings.ReLogin = false;
                Log.Debug("[{Method}] pobieranie ustawień", nameof(LoginSilent));
                var settings = await _servicesClient.GetSettings();
                if (settings != null) await _settingDb.AddItemsAsync(settings);

                

            }
            else
            {
                // Setting this flag makes FindObjectViewModel's remote search refuse to continue.
                Settings.LoginRequired = true;
                Log.Warning("[{Method}] failed {USER}", nameof(LoginSilent), user.UserID);

            }
            return lReturn;  
        }
        [RelayCommand]
        async Task FactoryReset()
        {
            Log.Warning("FactoryReset");
            // The production setting and the ClearDbDEBUG flag are both set before Init and InitDB
            // run.
            Settings.Production = 1;
            OnPropertyChanged(nameof(IsTest));
            Settings.ClearDbDEBUG = true;
            try
            {
                var db = Startup.ServiceProvider.GetService<ISqLiteDatabase>();
                await db.Init();
                await db.InitDB();
            }
            catch (Exception e)
            {
                Log.Error(e, "FactoryReset");
            }

            ToastOptions options = new ToastOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = Color.DarkRed,
                    Message = "Ustawienia przywrócone"
                },
                BackgroundColor = Color.White,
                Duration = TimeSpan.FromSeconds(2)
            };

            // The toast is shown even when reinitialising the database failed.
            await Application.Current.MainPage.DisplayToastAsync(options);


        }
    }
}
