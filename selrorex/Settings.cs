/*
 * Holds process-wide static state: the backend address choice and endpoint paths, SQLite file
 * names and open flags, the logged-in user and the last known device location. It also has small
 * file and text helpers. Per-user database names are derived from CurrentUser, so the paths change
 * as soon as a different user is assigned. GetCurrentLocation fills CurrentLocation and
 * CurrentPlacemark asynchronously, and the shared cancellation source lets
 * CancelGetCurrentLocation stop the most recent request.
 */
using System;
using System.IO;
using SQLite;
using selrorex.Services;
using selrorex.Models;
using System.Text;
using System.IO.Compression;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using selrorex.Code;
using Serilog;
using Microsoft.Extensions.DependencyInjection;

namespace selrorex
{
    public static class Settings
    {
        /// <summary>
        /// Each base URL is read once, at type initialization, from its environment variable; the
        /// built-in default is used only when the variable is unset.
        /// </summary>
        public static readonly string APIUrlTest = Environment.GetEnvironmentVariable("SELROREX_API_URL_TEST") ?? "https://apitest.backend.example";
        public static readonly string APIUrl = Environment.GetEnvironmentVariable("SELROREX_API_URL") ?? "https://apiv2.backend.example";

        public static bool ReLogin { get; set; } = false;



        /// <summary>
        /// Relative paths without a host. Most sit under /api, while the object and element posts
        /// use an /api/v2 prefix.
        /// </summary>
        public const string APIPathLogin = "/api/user";
        public const string APIPathCustomerGet = "/api/MOBILE_GET_CUSTOMER";
        public const string APIPathCommissionGet = "/api/MOBILE_GET_COMMISSION";
        public const string APIPathCommissionObjectGet = "/api/MOBILE_GET_COMMISSIONOBJECTS";
        public const string APIPathStoreGet = "/api/MOBILE_GET_STORE";
        public const string APIPathObjectElementGet = "/api/MOBILE_GET_COMMISSIONOBJECTELEMENT";
        public const string APIPathQuestionGet = "/api/MOBILE_GET_COMMISSIONQUESTION";
        public const string APIPathCheckConnection = "/api/MOBILE_CHECK_CONNECTION";
        public const string APIPathSendFile = "/api/MOBILE_SEND_FILE";
        public const string APIPathGetSettings = "/api/MOBILE_GET_SETTINGS";
        public const string APIPathPostObject = "/api/v2/MOBILE_POST_OBJECT";
        public const string APIPathPostPhoto = "/api/MOBILE_POST_PHOTO";
        public const string APIPathPostElement = "/api/v2/MOBILE_POST_ELEMENT";
        public const string APIPathPostQuestion = "/api/MOBILE_POST_QUESTION";
        public const string APIPathFindObjects = "/api/MOBILE_FIND_OBJECTS";
        public const string APIPathGetObjectById = "/api/MOBILE_GET_COMMISSIONOBJECTS_BY_OBJECTID";
        public const string APIPathGetCommissionById = "/api/MOBILE_GET_COMMISSION_BY_OBJECTID";
        public const string APIPathGetCustomerById = "/api/MOBILE_GET_CUSTOMER_BY_ID";
        public const string APIPathGetElementById = "/api/MOBILE_GET_COMMISSIONOBJECTELEMENT_BY_OBJECTID";
        public const string APIPathGetQuestionById = "/api/MOBILE_GET_COMMISSIONQUESTION_BY_OBJECTID";
        public const string APIPathCheckCommissionObject = "/api/MOBILE_CHECK_COMMISSIONOBJECT";
        public const string APIPathCheckPhoto = "/api/MOBILE_CHECK_PHOTO";
        public const string APIPathGetReasons = "/api/MOBILE_GET_COMMISSIONREASONS";
        public const string APIPathGetProducts = "/api/MOBILE_GET_COMMISSIONPRODUCTS";
        public const string APIPathGetRefusals = "/api/MOBILE_GET_COMMISSIONREFUSAL";
        public const string APIPathGetMessages = "/api/MOBILE_GET_MESSAGE";
        public const string APIPathPostMessageStatus = "/api/MOBILE_POST_MESSAGE_STATUS";





        public const string AppDatabaseFilename = "SelrorexApp.db3";
        /// <summary>
        /// Format templates whose {0} is filled with the normalized user id by DatabaseFilename and
        /// TestDatabaseFilename.
        /// </summary>
        private const string _databaseFilename = "Selrorex_{0}.db3";
        private const string _testDatabaseFilename = "SelrorexTest_{0}.db3";
        public static bool ClearDbDEBUG = false;
        public const SQLiteOpenFlags Flags = 
            // open the database in read/write mode
            SQLiteOpenFlags.ReadWrite |
            // create the database if it doesn't exist
            SQLiteOpenFlags.Create |
            // enable multi-threaded database access
            SQLiteOpenFlags.SharedCache;

        public static Location CurrentLocation;
        public static Placemark CurrentPlacemark;
        /// <summary>
        /// Resolved from Startup's provider on every access, so it can only be used after
        /// Startup.Init has assigned ServiceProvider. Because the interface is registered as a
        /// singleton, every access returns the same instance.
        /// </summary>
        public static IDataCommission CommisionDB => Startup.ServiceProvider.GetService<IDataCommission>();
        /// <summary>
        /// Replaced on each GetCurrentLocation call, so cancellation reaches only the most recent
        /// request.
        /// </summary>
        public static CancellationTokenSource cts;
        public static bool LoginRequired = false;

        /// <summary>
        /// Per-user file name, e.g. user "Łukasz" gives "Selrorex_Lukasz.db3". With no current user
        /// the format argument is null and the name becomes "Selrorex_.db3".
        /// </summary>
        public static string DatabaseFilename
        {
            get { return string.Format(_databaseFilename, UserIdNormalized); }
        }
        public static string TestDatabaseFilename
        {
            // Same per-user scheme as DatabaseFilename, but with the test template; for example,
            // user id "u7" gives "SelrorexTest_u7.db3".
            get { return string.Format(_testDatabaseFilename, UserIdNormalized); }
        }

        public static string DatabasePath
        {
            get
            {
                // The file sits in the local application data folder, and the name is recomputed
                // on every read, so changing CurrentUser changes the returned path.
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(basePath, DatabaseFilename);
            }
        }

        /// <summary>
        /// Null when no user is set, because RemovePolishDiacritics returns null input unchanged.
        /// </summary>
        public static string UserIdNormalized => RemovePolishDiacritics(CurrentUser?.UserID);

        public static string TestDatabasePath
        {
            get
            {
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(basePath, TestDatabaseFilename);
            }
        }
        public static string AppDatabasePath
        {
            get
            {
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The shared app database name has no user part, so this path stays the same
                // across logins.
                return Path.Combine(basePath, AppDatabaseFilename);
            }
        }


        /// <summary>
        /// Returns true only if the archive exists afterwards. Any exception is written to the
        /// console, not to the Serilog log, and reported as false.
        /// </summary>
        public static bool QuickZip(string directoryToZip, string destinationZipFullPath)
        {
            try
            {
                // The old archive is removed first because CreateFromDirectory fails when the
                // destination already exists. The removal happens even when the source directory
                // turns out to be missing.
                if (File.Exists(destinationZipFullPath))
                    File.Delete(destinationZipFullPath);

                if (!Directory.Exists(directoryToZip))
                    return false;

                // The last argument, includeBaseDirectory, makes the source directory's own name
                // the root folder inside the archive.
                ZipFile.CreateFromDirectory(directoryToZip, destinationZipFullPath,
                    CompressionLevel.Optimal, true);

                return File.Exists(destinationZipFullPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
                return false;
            }
        }

        public static UserLogin CurrentUser { get; set; }

        /// <summary>
        /// Starts at 1 and is compared against EnumProd.Przodek to pick the backend base URL.
        /// </summary>
        public static int Production { get; set; } = 1;

        public static string ProductionAPI
        {
            get
            {
                // Only the Przodek value selects the test URL; any other number selects the
                // production URL.
                if (Production == EnumProd.Przodek) return APIUrlTest;

                else return APIUrl;
            }
        }

        public static string LocationName
        {
            get
            {
                // Returns an empty string when there is no fix. The locality is added only when
                // reverse geocoding gave a placemark. For example, latitude 52.1 and longitude
                // 21.0 with no placemark give "Latitude: 52.1, Longitude: 21.0", with the numbers
                // in the current culture's format.
                if (CurrentLocation != null)
                {
                    if (CurrentPlacemark != null)
                        return $"Latitude: {CurrentLocation.Latitude}, Longitude: {CurrentLocation.Longitude} Locality: {CurrentPlacemark.Locality}";
                    else
                        return $"Latitude: {CurrentLocation.Latitude}, Longitude: {CurrentLocation.Longitude}";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Requests a medium-accuracy fix with a 10-second timeout, then reverse-geocodes it and
        /// keeps the first placemark. Every exception is logged and swallowed, so callers never see
        /// one. If the location call throws, both fields keep their old values. If geocoding
        /// throws, or the location comes back null, the new location is paired with the previous
        /// placemark.
        /// </summary>
        public static async Task GetCurrentLocation()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                // Stored in the shared field so CancelGetCurrentLocation can abort this request
                // while it is awaiting a fix.
                cts = new CancellationTokenSource();
                CurrentLocation = await Geolocation.GetLocationAsync(request, cts.Token);

                if (CurrentLocation != null)
                {
                    var placemarks = await Geocoding.GetPlacemarksAsync(CurrentLocation.Latitude, CurrentLocation.Longitude);
                    // A null or empty placemark list sets CurrentPlacemark to null, so
                    // LocationName then omits the locality.
                    CurrentPlacemark = placemarks?.FirstOrDefault();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                Log.Error(fnsEx, "Location not supported on device");
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                Log.Error(fneEx, "Location not enabled on device");
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                Log.Error(pEx, "Location permission error");
            }
            catch (Exception ex)
            {
                // Unable to get location
                Log.Error(ex, "Location Unable to get location");
            }

        }

        public static void CancelGetCurrentLocation()
        {
            // Does nothing before the first request or when the current source is already
            // cancelled.
            if (cts != null && !cts.IsCancellationRequested)
                cts.Cancel();
        }


        // Funkcja pomocnicza, która usuwa polskie znaki
        public static string RemovePolishDiacritics(string input)
        {
            // Null and empty strings are returned as they are, with no builder allocated.
            if (string.IsNullOrEmpty(input))
                return input;

            StringBuilder result = new StringBuilder();

            // Maps each of the nine Polish lowercase letters and their uppercase forms to one
            // ASCII letter and copies every other character, so the output length equals the input
            // length. For example, "Żółć" becomes "Zolc". Only precomposed characters match;
            // decomposed accents and other languages' letters pass through.
            foreach (char c in input)
            {
                switch (c)
                {
                    case 'ą':
                        result.Append('a');
                        break;
                    case 'ć':
                        result.Append('c');
                        break;
                    case 'ę':
                        result.Append('e');
                        break;
                    case 'ł':
                        result.Append('l');
                        break;
                    case 'ń':
                        result.Append('n');
                        break;
                    case 'ó':
                        result.Append('o');
                        break;
                    case 'ś':
                        result.Append('s');
                        break;
                    case 'ź':
                        result.Append('z');
                        break;
                    case 'ż':
                        result.Append('z');
                        break;
                    // Wielkie litery
                    case 'Ą':
                        result.Append('A');
                        break;
                    case 'Ć':
                        result.Append('C');
                        break;
                    case 'Ę':
                        result.Append('E');
                        break;
                    case 'Ł':
                        result.Append('L');
                        break;
                    case 'Ń':
                        result.Append('N');
                        break;
                    case 'Ó':
                        result.Append('O');
                        break;
                    case 'Ś':
                        result.Append('S');
                        break;
                    case 'Ź':
                        result.Append('Z');
                        break;
                    case 'Ż':
                        result.Append('Z');
                        break;
                    default:
                        result.Append(c);
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns only a file name, not a path. A free name comes back unchanged; otherwise _1, _2
        /// and so on are tried before the extension. For example, "photo.jpg" with photo.jpg and
        /// photo_1.jpg present gives "photo_2.jpg".
        /// </summary>
        public static string GetUniqueFileName(string directoryPath, string fileName)
        {
            // Tworzenie pełnej ścieżki do pliku
            string fullPath = Path.Combine(directoryPath, fileName);

            // Sprawdzenie, czy plik istnieje
            if (!File.Exists(fullPath))
            {
                return fileName; // Plik nie istnieje, zwróć nazwę bez zmian
            }

            // Rozdzielanie nazwy pliku i rozszerzenia
            string filenameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            // Only the last extension is split off, so "a.tar.gz" becomes "a.tar_1.gz".
            string extension = Path.GetExtension(fileName);

            // Tworzenie nowej nazwy z sufiksem `_{i}`
            int i = 1;
            string uniqueFileName;
            do
            {
                uniqueFileName = $"{filenameWithoutExtension}_{i}{extension}";
                fullPath = Path.Combine(directoryPath, uniqueFileName);
                i++;
            } while (File.Exists(fullPath)); // Powtarzaj, aż znajdziesz unikalną nazwę pliku

            return uniqueFileName;
        }
    }
}
