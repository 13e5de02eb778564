/*
 * Keeps a local message store in step with a remote service and shows the stored messages as a
 * list. Refresh first asks the service for messages newer than the latest stored one, saves them
 * as "Sent" and posts that status back. Messages flagged as commands start a log, photo or
 * database upload on the main thread and become "Done" when it succeeds. Refresh then reloads the
 * list from the database as display objects and, in a background task, moves any "ToSend" entries
 * to "Sent". Read and Delete act on SelectedItem, and Delete is enabled only for messages already
 * "Read".
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using selrorex.Models;
using selrorex.Models.Request;
using selrorex.Services;
using Serilog;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace selrorex.ViewModels
{
    public partial class MessageListViewModel : BaseViewModelGen
    {
        /// <summary>
        /// Built per instance and mapping both ways, so status edits made on display objects can be
        /// mapped back to Message and stored.
        /// </summary>
        IMapper _mapper;
        private readonly IMessageDatabase _messageDB;
        private readonly Code.IServicesClient _servicesClient;
        private readonly ProblemViewModel _problem;

        /// <summary>
        /// Replaced as a whole on each refresh rather than edited in place; ConfirmMessages walks
        /// this collection, so it has to be assigned before that runs.
        /// </summary>
        [ObservableProperty]
        System.Collections.ObjectModel.ObservableCollection<MessageDisplay> _messageItems;

        [ObservableProperty]
        MessageDisplay _selectedItem;

        public MessageListViewModel(IMessageDatabase messageDatabase, Code.IServicesClient service, ProblemViewModel problem)
        {
            _servicesClient = service;
            _mapper = ConfigureAutomapper();
            _messageDB = messageDatabase;
            _problem = problem;
        }

        /// <summary>
        /// Generated hook for SelectedItem; without it the Delete command would keep the enabled
        /// state of the previous selection.
        /// </summary>
        partial void OnSelectedItemChanged(MessageDisplay value)
        {
            DeleteCommand.NotifyCanExecuteChanged();
        }
 
        private IMapper ConfigureAutomapper()
        {
            var configuration = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Models.Message, Models.MessageDisplay>();
                cfg.CreateMap<Models.MessageDisplay, Models.Message>();
            });

            return configuration.CreateMapper();
        }

        [RelayCommand]
        public async Task Refresh()
        {
            // Reset in finally, so the indicator clears even when syncing or loading throws;
            // errors are only logged, not rethrown.
            IsRefreshing = true;
            try
            {
                // New messages are stored before the database read below, so they appear in the
                // reloaded list.
                await CheckNewMessages();

                var messages = await _messageDB.GetItemsAsync();
                var messagesDisplay = _mapper.Map<List<MessageDisplay>>(messages);
                MessageItems = new System.Collections.ObjectModel.ObservableCollection<MessageDisplay>(messagesDisplay);
                // Runs on the thread pool and is awaited, so Refresh finishes only after every
                // pending status has been posted.
                await Task.Run(async () =>
                {
                    await ConfirmMessages();
                });
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "MessageList.Refresh");
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Returns the number of new non-command messages; for example, 5 received of which 2 are
        /// commands gives 3. Commands with an unknown subject are still subtracted.
        /// </summary>
        public async Task<int> CheckNewMessages()
        {
            int messageCount = 0;
            List<Message> remMessages = null;
            bool testConnection = await _servicesClient.CheckConnectionAsync("MessageListViewModel");
            // A silent login is tried when the connection test fails or a login is required, but
            // downloading depends only on the original test result, which is not checked again
            // after the login.
            if (!testConnection || Settings.LoginRequired)
            {
                Log.Warning("Pobieranie wiadomości wymaga logowania");
                await Startup.ServiceProvider.GetService<LoginViewModel>().LoginSilent(Settings.CurrentUser);
            }
            if (testConnection)
            {
                // Only messages later than the newest stored date are requested, so repeated
                // refreshes do not fetch the same batch again.
                var lastMessageDate = await _messageDB.GetLastDateAsync();
                Log.Debug("Pobieranie wiadomości");
                remMessages = await _servicesClient.GetMessagesAsync(lastMessageDate);
            }

            if (remMessages != null && remMessages.Count > 0)
            {
                messageCount = remMessages.Count;
                // The batch is stored first, then each item is stored again after its status is
                // set to "Sent", so the database ends up with the updated status.
                await _messageDB.AddItemsAsync(remMessages);
                Log.Debug($"Zapisano {remMessages.Count} wiadomości do bazy");
                foreach (var item in remMessages)
                {
                    item.Status = "Sent";
                    await _messageDB.AddItemAsync(item);
                    await _servicesClient.PostMessageStatusAsync(item);
                    if (item.AresCommand)
                    {
                        messageCount--;
                        Log.Debug($"Odebrano polecenie {item.Subject}");
                        // Matching is case-insensitive through ToUpper; three spellings all
                        // trigger the same log upload.
                        switch (item.Subject.ToUpper())
                        {
                            case "SENDLOGDB":
                            case "SENDDBLOG":
                            case "SENDLOG":
                                _problem.ProblemInfo = "Automatyczna odpowiedź na żądanie logów";
                                // The request is prepared here and awaited, but the upload below
                                // is only queued on the main thread, so this method returns before
                                // it finishes and "Done" is set later.
                                SendFileRequest sendFile = await _problem.prepareSendFile(includeProblem: true, includePhoto: false);
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // Held true for the length of the upload and reset to false
                                    // afterwards.
                                    Startup.DoNotCheckMail = true;
                                    var sendTest = await _servicesClient.SendFile(sendFile);
                                    if (sendTest)
                                    {
                                        await SetCommandStatus(item, "Done");
                                    }
                                    Startup.DoNotCheckMail = false;
                                });

                                // Skips the rest of the loop body; the default case's break has
                                // the same effect because the switch is the last statement.
                                continue;
                            case "SENDALL":
                                _problem.ProblemInfo = "Automatyczna odpowiedź na żądanie logów i zdjęć";
                                sendFile = await _problem.prepareSendFile(includeProblem: true, includePhoto: true);
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    Startup.DoNotCheckMail = true;
                                    var sendTest = await _servicesClient.SendFile(sendFile);
                                    if (sendTest)
                                    {
                                        await SetCommandStatus(item, "Done");
                                    }
                                    Startup.DoNotCheckMail = false;
                                });
                                continue;
                            // This case prepares no request and sets no problem text here; the
                            // upload is left entirely to the problem view model.
                            case "SENDDB":
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    Startup.DoNotCheckMail = true;
                                    var sendTest = await _problem.SendFile(false);
                                    if (sendTest)
                                    {
                                        await SetCommandStatus(item, "Done");
                                    }
                                    Startup.DoNotCheckMail = false;
                                });
                                continue;
                            default:
                                Log.Warning("Nieznane polecenie {AresCommand}", item.Subject);
                                break;
                        }
                    }
                }
            }
            return messageCount;
        }

        /// <summary>
        /// Only "ToSend" or "Sent" may change, so a message already "Read", "Done" or "Deleted"
        /// keeps its status. Command messages are set to "Sent" beforehand, so "Done" normally
        /// applies.
        /// </summary>
        public async Task SetCommandStatus(Models.Message msg, string status) 
        {
            if (msg.Status.Equals("ToSend") || msg.Status.Equals("Sent"))
            {
                msg.Status = status;
                await _messageDB.AddItemAsync(msg);
                await _servicesClient.PostMessageStatusAsync(msg);
            }
        }

        [RelayCommand]
        public async Task Read()
        {
            if (SelectedItem == null)
            {
                await Shell.Current.DisplayAlert("Wiadomości", "Nie wybrano wiadomości", "OK");
                return;
            }
            // The message view model receives this value through its MessageID query property.
            string query = "MessagePage?MessageID=" + SelectedItem.MessageID;
            await Shell.Current.GoToAsync(query);
        }

        [RelayCommand(CanExecute = "canDelete")]
        public async Task Delete()
        {
            if (SelectedItem == null)
            {
                await Shell.Current.DisplayAlert("Wiadomości", "Nie wybrano wiadomości", "OK");
                return;
            }
            // Repeats the canDelete rule so that a direct call is refused with an alert instead of
            // deleting.
            if (SelectedItem.Status != "Read")
            {
                await Shell.Current.DisplayAlert("Wiadomości", "Tylko przeczytane wiadomości można usuwać", "OK");
                return;
            }
            SelectedItem.Status = "Deleted";
            // The refresh afterwards rebuilds the list from the database.
            await saveAndSendStatus(SelectedItem);
            await this.Refresh();
        }
        bool canDelete()
        {
            return SelectedItem != null && SelectedItem.Status.Equals("Read");
        }

        /// <summary>
        /// Runs on a background thread from Refresh; each "ToSend" message becomes "Sent" both
        /// locally and on the service.
        /// </summary>
        public async Task ConfirmMessages()
        {
            foreach (var message in MessageItems)
            {
                if (message.Status.Equals("ToSend"))
                {
                    message.Status = "Sent";
                    await saveAndSendStatus(message);
                }
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so one failing message does not stop the
        /// ConfirmMessages loop; the mapped copy, not the display object, is stored.
        /// </summary>
        async Task saveAndSendStatus(MessageDisplay messageDisplay)
        {
            try
            {
                var msg = _mapper.Map<Message>(messageDisplay);
                await _messageDB.AddItemAsync(msg);
                await _servicesClient.PostMessageStatusAsync(msg);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "[saveAndSendStatus]");
            }
        }
    }
}
