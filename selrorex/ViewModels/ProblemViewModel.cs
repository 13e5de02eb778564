/*
 * Gathers the app's database, and optionally log files and photos, into a zip archive, then
 * encodes it as base64 in a request and uploads it through the services client. Two relay commands
 * drive the upload: SendDB sends only the database, while SendProblem first checks the network and
 * confirms an empty description, then sends the database with logs. prepareSendFile builds the
 * request and SendFile uploads it. While these run, StatusInfo shows the current step and IsBusy
 * marks the screen as working; both are reset when the work ends. Incoming AresCommandMessage
 * values are only logged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using selrorex.Code;
using selrorex.Messages;
using selrorex.Services;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace selrorex.ViewModels
{
    public partial class ProblemViewModel : BaseViewModelGen, IRecipient<AresCommandMessage>
    {
        /// <summary>
        /// Performs the upload; after a failed send, its LastResponse status code is shown in the
        /// toast and the log.
        /// </summary>
        private readonly IServicesClient _servicesClient;
        private readonly IMessageDatabase _messageDB;

        /// <summary>
        /// Bound description text, copied into the Problem field of every request, database-only
        /// uploads included.
        /// </summary>
        [ObservableProperty]
        string problemInfo;

        /// <summary>
        /// Progress text set at each preparation and upload step and cleared in the finally blocks
        /// of prepareSendFile's caller chain.
        /// </summary>
        [ObservableProperty]
        string statusInfo;

        public ProblemViewModel(IMessageDatabase messageDatabase, IServicesClient servicesClient)
        {
            _messageDB = messageDatabase;
            _servicesClient = servicesClient;
        }

        /// <summary>
        /// Clears the description; SendProblem calls it before checking the result, so the text is
        /// cleared even when the upload failed.
        /// </summary>
        public async Task Init()
        {
            ProblemInfo = "";
        }

        [RelayCommand]
        async Task SendDB()
        {
            IsBusy = true;
            // Passing false leaves log files out and marks the request FileType as "Database".
            var result = await SendFile(false);
            IsBusy = false;
            if (result)
            {
                Serilog.Log.Debug($"[Problem.SendDB] wysyłanie bazy zakończone");
                await ShowToast("Wysyłanie bazy danych zakończone", 2);
            }
            else
            {
                // The status code comes from the client's last response, i.e. the one made by this
                // upload.
                Serilog.Log.Warning($"[Problem.SendDB] wystąpił błąd podczas wysyłania bazy {_servicesClient.LastResponse.StatusCode}");
                await ShowToast($"Wystąpił problem podczas wysyłania bazy danych\r\nStatusCode {_servicesClient.LastResponse.StatusCode}", 5);
            }
        }

        [RelayCommand]
        async Task SendProblem()
        {
            IsBusy = true;
            Serilog.Log.Debug($"[SendProblem] start");
            // Read once at the start; any value other than Internet, such as None or
            // ConstrainedInternet, stops the report.
            var networkAccess = Connectivity.NetworkAccess;
            try
            {
                if (networkAccess != NetworkAccess.Internet)
                {
                    await Xamarin.Forms.Shell.Current.DisplayAlert(
                        "Uwaga!",
                        "Brak połączenia z internetem",
                        "OK");
                    Serilog.Log.Warning($"[SendProblem] Brak połączenia z internetem");
                    // The finally block still runs on this early return, resetting StatusInfo and
                    // IsBusy.
                    return;
                }

                // An empty or whitespace-only description needs confirmation; answering no ends
                // the command without sending.
                if (string.IsNullOrWhiteSpace(ProblemInfo))
                {
                    if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                        "Zgłoś problem"
                        , "Brak opisu problemu." + Environment.NewLine + "Chcesz kontynuować zgłoszenie?" + Environment.NewLine + Environment.NewLine
                        + "Zostaną wysłane tylko logi aplikacji", "Tak", "Nie") == false)
                    {
                        return;
                    }
                }
                // Passing true adds all log files and marks FileType as "Logs".
                var result = await SendFile(true);
                await Init();
                if (result)
                {
                    await ShowToast("Wysyłanie problemu zakończone", 2);
                }
                else
                {
                    await ShowToast($"Wystąpił problem podczas wysyłania zgłoszenia\r\nStatusCode {_servicesClient.LastResponse.StatusCode}", 5);
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged here; the user sees no toast for them.
                Serilog.Log.Error(e, "ProblemVM.SendProblem");
            }
            finally
            {
                Serilog.Log.Debug($"[SendProblem] sent");
                StatusInfo = "";
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the request with the zipped data, or null if any copy, zip or read step throws.
        /// No caller in this class passes includePhoto as true.
        /// </summary>
        public async Task<Models.Request.SendFileRequest> prepareSendFile(bool includeProblem, bool includePhoto = false)
        {
            StatusInfo = "Przygotowywanie informacji";
            /// Ustal katalog roboczy
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Folder name is user id, TEST or PROD, and local time to the minute, e.g. user 42 in
            // production at 14:05 gives "42_PROD_2024-..._1405". Two runs in the same minute get
            // the same name, so every run, failed or not, removes its files before returning.
            string workDirectory = Path.Combine(appData, $"{Settings.CurrentUser.UserID}" + $"_{(Settings.Production == EnumProd.Przodek ? "TEST" : "PROD")}" + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmm"));
            /// Ustal nazwę pliku do zipa
            string targetPath = workDirectory + ".zip";
            try
            {
                // CreateDirectory succeeds if the folder already exists, but File.Copy below has
                // no overwrite flag and throws if a same-named file is already there, which yields
                // null.
                Directory.CreateDirectory(workDirectory);
                /// Kopiuj bazę danych do katalogu roboczego
                StatusInfo = "Kopiowanie bazy danych";
                // The same Przodek check picks the test database here and the "TEST" label in the
                // folder name.
                if (Settings.Production == EnumProd.Przodek)
                {
                    File.Copy(Settings.TestDatabasePath, Path.Combine(workDirectory, Settings.TestDatabaseFilename));
                }
                else
                {
                    File.Copy(Settings.DatabasePath, Path.Combine(workDirectory, Settings.DatabaseFilename));
                }
                /// Kopiuj aktualne logi do katalogu roboczego
                if (includeProblem)
                {
                    StatusInfo = "Kopiowanie logów";
                    var d = new DirectoryInfo(appData);
                    // Every .log file directly under LocalApplicationData is copied.
                    foreach (var file in d.GetFiles("*.log").OrderByDescending(fi => fi.CreationTime).ToList())
                    {
                        File.Copy(file.FullName, Path.Combine(workDirectory, file.Name));
                    }
                }
                /// Kopiuj aktualne zdjęcia do katalogu roboczego
                if (includePhoto)
                {
                    StatusInfo = "Kopiowanie zdjęć";
                    // Photos come from FileSystem.AppDataDirectory, a different base directory
                    // from the one used for logs.
                    var d = new DirectoryInfo(FileSystem.AppDataDirectory);
                    foreach (var file in d.GetFiles("*.jpg").OrderByDescending(fi => fi.CreationTime).ToList())
                    {
                        File.Copy(file.FullName, Path.Combine(workDirectory, file.Name));
                    }
                }
                // The zip path sits beside the work folder, not inside it, so the archive does not
                // try to include itself.
                StatusInfo = "Przygotowywanie archiwum zip";
                /// Utworzenie zipa z całego katalogu roboczego
                ZipFile.CreateFromDirectory(workDirectory, targetPath);
                /// Zbuduj obiekt do wysłania
                Models.Request.SendFileRequest r = new Models.Request.SendFileRequest();
                // The whole archive is held in memory and base64 grows it by a third, e.g. a 3 MB
                // zip becomes a 4 MB string.
                byte[] fileData = File.ReadAllBytes(targetPath);
                r.Img = Convert.ToBase64String(fileData);
                // Only the archive's name is sent, i.e. the work folder name plus ".zip".
                r.FileName = Path.GetFileName(targetPath);
                r.UserID = Settings.CurrentUser.UserID;
                // FileType depends only on includeProblem; adding photos does not change it.
                r.FileType = includeProblem ? "Logs" : "Database";
                r.Problem = ProblemInfo;
                return r;
            }
            catch (Exception e)
            {
                Serilog.Log.Error("[ProblemVM].prepareSendFile {error}", e);
                return null;
            }
            finally
            {
                /// Usuwanie plików roboczych
                try
                {
                    // Cleanup failures are only logged; a built request is still returned because
                    // its content is already in memory.
                    if (Directory.Exists(workDirectory)) Directory.Delete(workDirectory, true);
                    // File.Delete does not throw when the zip was never created, so cleanup after
                    // an early failure only removes the folder.
                    File.Delete(targetPath);
                }
                catch (Exception ee)
                {
                    Serilog.Log.Error("[ProblemVM].prepareSendFile Delete files {error}", ee);
                }
            }
        }

        /// <summary>
        /// Returns true only when the client reports success; an exception during the upload yields
        /// false.
        /// </summary>
        public async Task<bool> SendFile(bool includeProblem)
        {
            bool sentResult = false;
            // Called outside the try because prepareSendFile handles its own errors; its null
            // result on failure is passed to the client as is.
            var f = await prepareSendFile(includeProblem);
            try
            {
                StatusInfo = "Wysyłanie archiwum zip";
                sentResult = await _servicesClient.SendFile(f);
                return sentResult;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Błąd {Method} Produkcja = {Production}",
                 nameof(SendFile), Settings.Production);
                return sentResult;
            }
            finally
            {
                StatusInfo = "";
            }
        }

        public void Receive(AresCommandMessage message)
        {
            // The command's subject is only logged; nothing else reacts to the message.
            Serilog.Log.Debug("Odebrano polecenie {command}", message.Value.Subject);
        }

    }
}
