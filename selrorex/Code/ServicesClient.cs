/*
 * Wraps the app's calls to its backend HTTP API. Each public method builds a POST request through
 * createRequest, attaches a JSON body (usually carrying the current user's ID), executes it on the
 * shared RestClient and stores the raw reply in LastResponse. It then turns that reply into a
 * model, a bool or null. Read methods deserialize the body with Newtonsoft.Json and return null
 * for non-2xx or failed transport, for a body matching their Message check, and, where the call
 * sits inside try/catch, for any exception. Post and check methods return true only on a
 * successful reply, and most bodies read Settings.CurrentUser.UserID, so a user is normally set
 * before they are called. Storage and database sizes are also formatted here for the device
 * profile that GetSettings sends.
 */
using NativeMedia;
using Newtonsoft.Json;
using selrorex.Models;
using selrorex.Models.Request;
using selrorex.Models.Response;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace selrorex.Code
{
    /// <summary>
    /// Implements IServicesClient over RestSharp; an instance keeps one RestClient and the last
    /// reply, so calls on the same instance share that state.
    /// </summary>
    public class ServicesClient : IServicesClient
    {
        /// <summary>
        /// One RestClient is used for every request. Its base URL is reapplied in createRequest, so
        /// it is not fixed at construction.
        /// </summary>
        RestClient client;

        /// <summary>
        /// Raw reply of the most recent call that got one. Each call overwrites it, so with
        /// overlapping calls it holds whichever finished last. A call that throws before the
        /// request executes leaves the previous value in place.
        /// </summary>
        public IRestResponse LastResponse { get; set; }

        public ServicesClient()
        {
            // Base URL taken from Settings at construction. createRequest sets it again on every
            // request anyway.
            client = new RestClient(Settings.ProductionAPI);
            // The NTLM authenticator is set once on the client and so applies to every request, in
            // addition to any bearer header that createRequest adds.
            client.Authenticator = new NtlmAuthenticator();
        }

        /// <summary>
        /// Builds every request in this class: always POST, JSON body format, a no-cache header and
        /// a log line with the target. The caller then adds the body and executes it on the shared
        /// client.
        /// </summary>
        RestRequest createRequest(string path)
        {
            var r = new RestRequest(path, RestSharp.Method.POST);
            r.AddHeader("cache-control", "no-cache");
            Log.Information("[ServiceClient] API "+Settings.ProductionAPI+" "+path);
            // The base URL is reapplied from Settings on every request, so a changed
            // Settings.ProductionAPI takes effect on the next call without rebuilding the client.
            client.BaseUrl = new Uri(Settings.ProductionAPI);
            r.RequestFormat = DataFormat.Json;

            // The bearer header is added only when a current user exists and has a non-empty
            // token. Before login, requests carry NTLM only.
            if (Settings.CurrentUser != null && !string.IsNullOrEmpty(Settings.CurrentUser.Token))
            {
                // add auth header
                r.AddHeader("Authorization", "Bearer " + Settings.CurrentUser.Token);
            }

            return r;
        }

        /// <summary>
        /// Posts the credentials object itself as the body and returns the UserLogin the server
        /// sends back, or null. The body does not read CurrentUser, so this works before login,
        /// though a token still held in Settings is sent as a bearer header. There is no try/catch
        /// here, so malformed JSON from DeserializeObject throws to the caller.
        /// </summary>
        public async Task<UserLogin> login(UserLogin u)
        {

            var request = createRequest(Settings.APIPathLogin);

            request.AddJsonBody(u);
            IRestResponse response = await client.ExecuteAsync(request);
            // Stored before the success check so callers can inspect the status code or body even
            // when null is returned.
            LastResponse = response;
            if (response.IsSuccessful)
            {
                // A successful reply whose text contains Message anywhere is treated as a
                // rejection. The test is a plain substring match, not a parse, so a body like
                // {"Message":"..."} and a body with that word inside any value both give null.
                // Most getters below use the same rule.
                if (response.Content.Contains("Message"))
                {
                    return null;
                }
                else
                {
                    // Any other 2xx body is deserialized as a UserLogin; a body of null
                    // deserializes to null.
                    return JsonConvert.DeserializeObject<UserLogin>(response.Content);
                }
            }
            else
            {
                // Only non-successful replies are logged here; a reply rejected by the Message
                // check returns null without a log entry.
                Log.Warning("ServiceClient Login {response}", response.ErrorMessage);
            }

            return null;
        }

        /// <summary>
        /// Pattern shared by most list getters below. The body is a UserRequest holding the current
        /// user's ID. A 2xx reply without Message yields the deserialized list; anything else
        /// yields null. A null CurrentUser throws inside the try and ends as a logged error and
        /// null.
        /// </summary>
        public async Task<List<Customer>> GetCustomersAsync()
        {
            try
            {
                var request = createRequest(Settings.APIPathCustomerGet);
                request.AddJsonBody(new UserRequest() { UserID = Settings.CurrentUser.UserID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        // A body of [] gives an empty list, which callers can tell apart from the
                        // null that signals a failure or a Message reply.
                        return JsonConvert.DeserializeObject<List<Customer>>(response.Content);
                    }
                }

                // A failed reply returns null here without a warning; only thrown exceptions are
                // logged.
                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCustomersAsync");
                return null;
            }
        }

        /// <summary>
        /// Same request and null rules as GetCustomersAsync, against the commission path,
        /// deserialized as a list of Commission.
        /// </summary>
        public async Task<List<Commission>> GetCommissionAsync()
        {
            try
            {
                var request = createRequest(Settings.APIPathCommissionGet);
                request.AddJsonBody(new UserRequest() { UserID = Settings.CurrentUser.UserID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<Commission>>(response.Content);
                    }
                }

                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCommissionAsync");
                return null;
            }
        }

        /// <summary>
        /// Same pattern again for stores. A failed reply returns null without a log entry;
        /// exceptions are logged and also give null.
        /// </summary>
        public async Task<List<Store>> GetStoreAsync()
        {
            try
            {
                var request = createRequest(Settings.APIPathStoreGet);
                request.AddJsonBody(new UserRequest() { UserID = Settings.CurrentUser.UserID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<Store>>(response.Content);
                    }
                }


                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetStoreAsync");

                return null;
            }
        }

        /// <summary>
        /// Same pattern for commission objects, keyed only by the current user's ID.
        /// </summary>
        public async Task<List<CommissionObject>> GetCommisionObjectAsync()
        {
            try
            {
                var request = createRequest(Settings.APIPathCommissionObjectGet);
                request.AddJsonBody(new UserRequest() { UserID = Settings.CurrentUser.UserID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<CommissionObject>>(response.Content);
                    }
                }

                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCommisionObjectAsync");

                return null;
            }
        }

        /// <summary>
        /// Same pattern for object elements. Unlike the getters above, it logs ResponseStatus and
        /// ErrorMessage before returning null for a non-2xx reply.
        /// </summary>
        public async Task<List<ObjectElement>> GetCommisionObjectElementAsync()
        {
            try
            {
                var request = createRequest(Settings.APIPathObjectElementGet);
                request.AddJsonBody(new UserRequest() { UserID = Settings.CurrentUser.UserID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<ObjectElement>>(response.Content);
                    }
                }
               
                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetCommisionObjectElementAsync", response.ResponseStatus, response.ErrorMessage);


                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCommisionObjectElementAsync");

                return null;
            }
        }

        /// <summary>
        /// Sends the commission ID together with the user ID in a GetProductsRequest. A null or
        /// unknown ID is passed through unchanged, and the server's reply decides the result.
        /// </summary>
        public async Task<List<CommissionProduct>> GetCommissionProductAsync(string CommissionID)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetProducts);
                request.AddJsonBody(new GetProductsRequest() { UserID = Settings.CurrentUser.UserID, CommissionID = CommissionID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<CommissionProduct>>(response.Content);
                    }
                }
                
                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetCommissionProductAsync", response.ResponseStatus, response.ErrorMessage);
                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCommissionProductAsync");
                return null;
            }
        }

        /// <summary>
        /// Reuses GetProductsRequest as the body, so the refusals endpoint receives the same UserID
        /// and CommissionID pair as the products endpoint.
        /// </summary>
        public async Task<List<CommissionRefusal>> GetCommissionRefusalAsync(string CommissionID)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetRefusals);
                request.AddJsonBody(new GetProductsRequest() { UserID = Settings.CurrentUser.UserID, CommissionID = CommissionID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<CommissionRefusal>>(response.Content);
                    }
                }
                
                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetCommissionRefusalAsync", response.ResponseStatus, response.ErrorMessage);
                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCommissionRefusalAsync");
                return null;
            }
        }

        /// <summary>
        /// Reads the question list for the current user, with the same Message and null rules and a
        /// warning logged on failed replies.
        /// </summary>
        public async Task<List<QuestionModel>> GetQuestionAsync()
        {
            try
            {
                var request = createRequest(Settings.APIPathQuestionGet);
                request.AddJsonBody(new UserRequest() { UserID = Settings.CurrentUser.UserID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<QuestionModel>>(response.Content);
                    }
                }
                
                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetQuestionAsync", response.ResponseStatus, response.ErrorMessage);
                
                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetQuestionAsync");
                return null;
            }
        }

        /// <summary>
        /// Reachability probe that returns true on any 2xx reply, regardless of the body.
        /// MethodName is sent to the server as Method. There is no try/catch, so a null CurrentUser
        /// throws to the caller instead of returning false.
        /// </summary>
        public async Task<bool> CheckConnectionAsync(string MethodName)
        {
            var request = createRequest(Settings.APIPathCheckConnection);
            // RestSharp request timeouts are in milliseconds, so an unreachable server yields
            // false after about ten seconds.
            request.Timeout = 10000;
            request.AddJsonBody(new CheckConnectionRequest() { Method = MethodName, UserID = Settings.CurrentUser.UserID });
            IRestResponse response = await client.ExecuteAsync(request);
            LastResponse = response;
            if (response.IsSuccessful)
                return true;

            Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetQuestionAsync", response.ResponseStatus, response.ErrorMessage);

            return false;
        }

        /// <summary>
        /// Asks the server about one object ID. Returns true only when the reply is 2xx and its
        /// Status deserializes to exactly OK (a case-sensitive comparison). Malformed JSON throws
        /// and is caught, giving false.
        /// </summary>
        public async Task<bool> CheckCommisionObject(string ObjectID)
        {
            try
            {
                var request = createRequest(Settings.APIPathCheckCommissionObject);
                request.AddJsonBody(new CheckObjectRequest() { CommissionObjectID = ObjectID, UserID = Settings.CurrentUser.UserID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    // The body is parsed only after a 2xx reply. An empty body deserializes to
                    // null rather than throwing.
                    CheckObjectResponse res = JsonConvert.DeserializeObject<CheckObjectResponse>(response.Content);
                    // The null-conditional keeps a null result from throwing. null never equals
                    // OK, so that case falls to the warning and false.
                    if (res?.Status == "OK")
                    {
                        return true;
                    }
                    else
                	{
                        Log.Warning("ServiceClient {API} Status {Status}", "CheckCommisionObject", res?.Status);
                    }
                }
                else
                {
                    Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "CheckCommisionObject", response.StatusCode, response.ErrorMessage);
                }
                return false;
            }
            catch (Exception er)
            {
                Log.Error(er, "CheckCommisionObject");
                return false;
            }
        }

        /// <summary>
        /// Same check pattern as CheckCommisionObject, for one photo ID: true only on a 2xx reply
        /// whose Status is exactly OK; every other outcome, including a caught exception, gives
        /// false.
        /// </summary>
        public async Task<bool> CheckPhoto(string photoID)
        {
            try
            {
                var request = createRequest(Settings.APIPathCheckPhoto);
                request.AddJsonBody(new CheckPhotoRequest() { ID = photoID, UserID = Settings.CurrentUser.UserID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    CheckPhotoResponse res = JsonConvert.DeserializeObject<CheckPhotoResponse>(response.Content);
                    if (res?.Status == "OK")
                    {
                        return true;
                    }
                    else
                    {
                        Log.Warning("ServiceClient {API} Status {Status}", "CheckPhoto", res?.Status);
                    }
                }
                else
                {
                    Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "CheckPhoto", response.StatusCode, response.ErrorMessage);
                }
                return false;
            }
            catch (Exception er)
            {
                Log.Error(er, "[CheckPhoto]");
                return false;
            }
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the largest suffix is reached, then
        /// prints up to two decimals. Example: 1536 takes one pass to size 1.5 with i=1, giving
        /// "1.5 KB"; 1048576 takes two passes, giving "1 MB"; 0 gives "0 B". Negative input never
        /// enters the loop and prints in B. The decimal separator follows the current culture.
        /// </summary>
        public string FormatBytes(long bytes)
        {
            string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            double size = bytes;
            // The loop body is empty; the increment clause advances the suffix index and divides
            // the size together. The i bound stops at TB, so suffixes[i] stays in range and larger
            // sizes just print more TB, e.g. 2048 TB.
            for (; size >= 1024 && i < suffixes.Length - 1; i++, size /= 1024)
            {
            }

            // The 0.## format drops trailing zeros, so 1.50 prints as 1.5 and 2.00 as 2.
            return String.Format("{0:0.##} {1}", size, suffixes[i]);
        }

        /// <summary>
        /// Returns the free space as a formatted string such as "1.5 GB".
        /// Any failure to read the drive yields "n/a".
        /// </summary>
        public string GetAvailableStorageSpaceText()
        {
            try
            {
                // The DriveInfo is built from the app data folder, so the free space reported is
                // that of the volume holding it.
                DriveInfo dInfo = new DriveInfo(FileSystem.AppDataDirectory);
                return FormatBytes(dInfo.AvailableFreeSpace);
            }
            catch (Exception)
            {
                return "n/a";
            }
        }

        /// <summary>
        /// Returns the SQLite file's size through FormatBytes. A missing file and any failure
        /// reading it both give n/a, so callers always get a string.
        /// </summary>
        public string GetSqliteDatabaseSizeText()
        {
            try
            {
                if (System.IO.File.Exists(Settings.DatabasePath))
                {
                    System.IO.FileInfo info = new System.IO.FileInfo(Settings.DatabasePath);
                    return FormatBytes(info.Length);
                }
                return "n/a";
            }
            catch (Exception)
            {
                return "n/a";
            }
        }

        /// <summary>
        /// Sends a device profile with the user ID and returns the setting list. The profile holds
        /// device type, idiom, maker, OS version, model, screen size, app build and version, free
        /// space and database size. The two size helpers never throw, so unreadable storage cannot
        /// stop the request; only a missing CurrentUser or a failing device query ends in the
        /// catch.
        /// </summary>
        public async Task<List<SettingModel>> GetSettings()
        {
            try
            {
                var request = createRequest(Settings.APIPathGetSettings); 
                // Screen is sent as width x height from the main display info, e.g. 1080x1920.
                // Both values are pixel counts as reported by Xamarin.Essentials.
                SettingsRequest sr = new SettingsRequest {
                    UserID = Settings.CurrentUser.UserID,
                    DeviceType = DeviceInfo.DeviceType.ToString(),
                    Idiom = DeviceInfo.Idiom.ToString(),
                    Manufacturer = DeviceInfo.Manufacturer,
                    Version = DeviceInfo.VersionString,
                    Model = DeviceInfo.Model,
                    Screen = $"{DeviceDisplay.MainDisplayInfo.Width}x{DeviceDisplay.MainDisplayInfo.Height}",
                    AppBuild = VersionTracking.CurrentBuild,
                    AppVersion = VersionTracking.CurrentVersion,
                    AvailableFreeSpace = GetAvailableStorageSpaceText(),
                    SqliteDatabaseSize = GetSqliteDatabaseSizeText()
                };
                // The profile is logged before it is sent, so it reaches the log even when the
                // request then fails.
                Log.Information("DeviceInfo\r\nUserId {UserID}\r\nDeviceType {DeviceType}\r\nIdiom {Idiom}\r\nManufacturer {Manufacturer}\r\nVersion {Version}\r\nModel {Model}\r\nScreen {Screen}\r\nAppBuild {AppBuild}\r\nAppVersion {AppVersion}\r\nAvailableFreeSpace {AvailableFreeSpace}\r\nSqliteDatabaseSize {SqliteDatabaseSize}",
                    sr.UserID, sr.DeviceType, sr.Idiom, sr.Manufacturer, sr.Version, sr.Model, sr.Screen, sr.AppBuild, sr.AppVersion, sr.AvailableFreeSpace, sr.SqliteDatabaseSize);
                    request.AddJsonBody(sr);
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<SettingModel>>(response.Content);
                    }
                }
                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetSettings", response.ResponseStatus, response.ErrorMessage);
                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetSettings");
                return null;
            }
        }

        /// <summary>
        /// Uploads a batch of element records as one JSON array. Returns true on any 2xx reply
        /// without inspecting the body. There is no try/catch here, so exceptions propagate to the
        /// caller.
        /// </summary>
        public async Task<bool> PostObjectElement(List<ObjectElementRequest> elements)
        {
            var request = createRequest(Settings.APIPathPostElement);
            request.AddJsonBody(elements);
            IRestResponse response = await client.ExecuteAsync(request);
            LastResponse = response;
            if (response.IsSuccessful)
                return true;
            Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "PostObjectElement", response.ResponseStatus, response.ErrorMessage);
            return false;
        }

        /// <summary>
        /// Single-object overload. It posts to the same path as the list overload below, so the
        /// server receives either a JSON object or an array depending on which one is called.
        /// </summary>
        public async Task<bool> PostObject(CommissionObjectRequest commissionObject)
        {
            var request = createRequest(Settings.APIPathPostObject);
            request.AddJsonBody(commissionObject);
            IRestResponse response = await client.ExecuteAsync(request);
            LastResponse = response;
            if (response.IsSuccessful)
                return true;
            Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "PostObject", response.ResponseStatus, response.ErrorMessage);
            
            return false;
        }

        /// <summary>
        /// List overload: the whole batch goes in one request, so one failed reply reports false
        /// for all items.
        /// </summary>
        public async Task<bool> PostObject(List<CommissionObjectRequest> objects)
        {
            var request = createRequest(Settings.APIPathPostObject);
            request.AddJsonBody(objects);
            IRestResponse response = await client.ExecuteAsync(request);
            LastResponse = response;
            if (response.IsSuccessful)
                return true;
            Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "PostObject", response.ResponseStatus, response.ErrorMessage);

            return false;
        }


        /// <summary>
        /// Posts a batch of question answers as a JSON array. Returns true on any 2xx reply;
        /// exceptions are not caught.
        /// </summary>
        public async Task<bool> PostQuestion(List<QuestionRequest> questions)
        {
            var request = createRequest(Settings.APIPathPostQuestion);
            request.AddJsonBody(questions);
            IRestResponse response = await client.ExecuteAsync(request);
            LastResponse = response;
            if (response.IsSuccessful)
                return true;
            Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "PostQuestion", response.ResponseStatus, response.ErrorMessage);
            return false;
        }

        /// <summary>
        /// Posts the photo record as JSON, with the same true-on-2xx rule as the other posts.
        /// </summary>
        public async Task<bool> PostPhoto(PhotoRequest photo,string path)
        {
            var request = createRequest(Settings.APIPathPostPhoto);
            request.AddJsonBody(photo);
            IRestResponse response = await client.ExecuteAsync(request);
            LastResponse = response;
            if (response.IsSuccessful)
                return true;
            // On failure this logs the reply body rather than ErrorMessage, so the server's own
            // error text ends up in the log.
            Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "PostPhoto", response.ResponseStatus, response.Content);
            
            return false;
        }


        /// <summary>
        /// Posts a SendFileRequest as JSON. Request building happens before the try, so only
        /// execution and logging are guarded. A thrown exception during execution is logged and
        /// gives false.
        /// </summary>
        public async Task<bool> SendFile(SendFileRequest file)
        {
            var request = createRequest(Settings.APIPathSendFile);
            request.AddJsonBody(file);
            try
            {
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                    return true;
                // The HTTP status code and the reply body are logged, not RestSharp's
                // ErrorMessage.
                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "SendFile", response.StatusCode, response.Content);
                return false;
            }
            catch(Exception e)
            {
                Log.Error("ServiceClient {API} {Error}", "SendFile", e);
                return false;
            }
        }


        /// <summary>
        /// Text search sent as a FindObjectsRequest with the user ID. It follows the same Message
        /// and null rules as the list getters, and an empty result list comes back as an empty
        /// list.
        /// </summary>
        public async Task<List<CommissionObjectWithName>> FindObjectsAsync(string searchText)
        {
            try
            {
                var request = createRequest(Settings.APIPathFindObjects);
                request.AddJsonBody(new FindObjectsRequest() { UserID = Settings.CurrentUser.UserID, Text = searchText });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<CommissionObjectWithName>>(response.Content);
                    }
                }

                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "FindObjectsAsync", response.ResponseStatus, response.ErrorMessage);


                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetQuestionAsync");
                return null;
            }
        }

        /// <summary>
        /// Accepts either a single JSON object or an array from the server. Example: [] gives null,
        /// [{...},{...}] gives the first element, and {...} is deserialized directly. Message
        /// replies, failures and exceptions give null.
        /// </summary>
        public async Task<CommissionObject> GetObjectByIdAsync(string CommissionObjectID)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetObjectById); 
                request.AddJsonBody(new GetObjectRequest() { UserID = Settings.CurrentUser.UserID, CommissionObjectID = CommissionObjectID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        // The first character of the body decides the shape: a body starting with
                        // [ is read as a list and only its first item is kept.
                        if (response.Content.StartsWith("["))
                        {
                            var list = JsonConvert.DeserializeObject<List<CommissionObject>>(response.Content);
                            // An empty list returns null, the same value as a not-found or failed
                            // call.
                            if (list.Count > 0)
                                return list[0];
                            else
                                return null;
                        } else
                        {
                            return JsonConvert.DeserializeObject<CommissionObject>(response.Content);
                        }
                    }
                }

                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetObjectByIdAsync", response.ResponseStatus, response.ErrorMessage);


                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetObjectByIdAsync");
                return null;
            }
        }

        /// <summary>
        /// Sends the ID in GetObjectRequest's CommissionObjectID field even though the result is a
        /// Commission. Handling of a list versus a single object matches GetObjectByIdAsync.
        /// </summary>
        public async Task<Commission> GetCommissionByIdAsync(string CommissionObjectID)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetCommissionById);
                request.AddJsonBody(new GetObjectRequest() { UserID = Settings.CurrentUser.UserID, CommissionObjectID = CommissionObjectID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        if (response.Content.StartsWith("["))
                        {
                            var list = JsonConvert.DeserializeObject<List<Commission>>(response.Content);
                            if (list.Count > 0)
                                return list[0];
                            else
                                return null;
                        }
                        else
                        {
                            return JsonConvert.DeserializeObject<Commission>(response.Content);
                        }
                    }
                }

                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetCommissionByIdAsync", response.ResponseStatus, response.ErrorMessage);

                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCommissionByIdAsync");
                return null;
            }
        }
        /// <summary>
        /// Returns all elements for one object ID as a list, with no single-object fallback. A
        /// non-array body throws during deserialization and ends as null via the catch.
        /// </summary>
        public async Task<List<ObjectElement>> GetElementByIdAsync(string CommissionObjectID)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetElementById);
                request.AddJsonBody(new GetObjectRequest() { UserID = Settings.CurrentUser.UserID, CommissionObjectID = CommissionObjectID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<ObjectElement>>(response.Content);
                    }
                }

                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetElementByIdAsync", response.ResponseStatus, response.ErrorMessage);

                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetElementByIdAsync");
                return null;
            }
        }
        /// <summary>
        /// Returns the questions tied to one object ID, with the same list-only deserialization and
        /// null rules as GetElementByIdAsync.
        /// </summary>
        public async Task<List<QuestionModel>> GetQuestionByIdAsync(string CommissionObjectID)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetQuestionById);
                request.AddJsonBody(new GetObjectRequest() { UserID = Settings.CurrentUser.UserID, CommissionObjectID = CommissionObjectID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<QuestionModel>>(response.Content);
                    }
                }

                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetQuestionByIdAsync", response.ResponseStatus, response.ErrorMessage);


                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetQuestionByIdAsync");
                return null;
            }
        }

        /// <summary>
        /// Sends the commission ID in a GetCommissionReasonsRequest and returns the reasons list,
        /// or null under the usual rules.
        /// </summary>
        public async Task<List<CommissionReason>> GetCommissionReasonsAsync(string CommissionID)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetReasons);
                request.AddJsonBody(new GetCommissionReasonsRequest() { UserID = Settings.CurrentUser.UserID, CommissionID = CommissionID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<CommissionReason>>(response.Content);
                    }
                }
                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetCommissionReasonsAsync", response.ResponseStatus, response.ErrorMessage);


                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCommissionReasonsAsync");
                return null;
            }
        }

        /// <summary>
        /// Looks up one customer by ID and accepts either an array, whose first element is taken or
        /// null if empty, or a single object, as in GetObjectByIdAsync.
        /// </summary>
        public async Task<Customer> GetCustomerByIdAsync(string CustomerID)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetCustomerById);
                request.AddJsonBody(new GetCustomerRequest() { UserID = Settings.CurrentUser.UserID, CustomerID= CustomerID });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    if (response.Content.Contains("Message"))
                    {
                        return null;
                    }
                    else
                    {
                        if (response.Content.StartsWith("["))
                        {
                            var list = JsonConvert.DeserializeObject<List<Customer>>(response.Content);
                            if (list.Count > 0)
                                return list[0];
                            else
                                return null;
                        }
                        else
                        {
                            return JsonConvert.DeserializeObject<Customer>(response.Content);
                        }
                    }
                }

                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetCustomerByIdAsync", response.ResponseStatus, response.ErrorMessage);

                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetCustomerByIdAsync");
                return null;
            }
        }

        /// <summary>
        /// Sends LastDate in the round-trip O format, which keeps fractional seconds and the
        /// DateTime's Kind (Z for UTC, an offset for Local, none for Unspecified), and returns the
        /// message list the server sends back.
        /// </summary>
        public async Task<List<Message>> GetMessagesAsync(DateTime LastDate)
        {
            try
            {
                var request = createRequest(Settings.APIPathGetMessages);
                request.AddJsonBody(new MessageRequest() { UserID = Settings.CurrentUser.UserID, LastDate = LastDate.ToString("O") });
                IRestResponse response = await client.ExecuteAsync(request);
                LastResponse = response;
                if (response.IsSuccessful)
                {
                    // Unlike the other getters, this tests for the exact pair "Message":"OK"
                    // rather than the bare word, so bodies that contain Message elsewhere still
                    // deserialize. The OK reply yields null, the same value a failure gives.
                    if (response.Content.Contains("\"Message\":\"OK\""))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<List<Message>>(response.Content);
                    }
                }
                Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "GetMessagesAsync", response.ResponseStatus, response.ErrorMessage);
                return null;
            }
            catch (Exception er)
            {
                Log.Error(er, "GetMessagesAsync");
                return null;
            }
        }

        /// <summary>
        /// Reports one message's status. Only MessageID and Status are copied from the message,
        /// along with the current user ID. There is no try/catch, so a null message or CurrentUser
        /// throws to the caller; otherwise the result is true only on a 2xx reply.
        /// </summary>
        public async Task<bool> PostMessageStatusAsync(Message message)
        {
            var request = createRequest(Settings.APIPathPostMessageStatus);
            request.AddJsonBody(new MessageResponse() { UserID = Settings.CurrentUser.UserID, MessageID = message.MessageID, Status = message.Status });
            IRestResponse response = await client.ExecuteAsync(request);
            LastResponse = response;
            if (response.IsSuccessful)
                return true;
            Log.Warning("ServiceClient {API} {ResponseStatus} {ErrorMessage}", "PostMessageStatusAsync", response.ResponseStatus, response.ErrorMessage);
            return false;
        }
    }


}
