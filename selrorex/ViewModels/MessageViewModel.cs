/*
 * Shows a single message chosen by the MessageID navigation parameter. CheckQuery loads it from
 * the local database. If the message is neither "Read" nor "Done", it either starts a download of
 * the linked object, reloading and reporting status when that succeeds, or marks the message
 * "Read" locally and on the service. GoToObject is enabled only for downloadable messages in
 * "Done" and opens the picture page for their object. setStatus shows a short text that a
 * 30-second timer hides again.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using selrorex.Models;
using selrorex.Services;
using Serilog;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace selrorex.ViewModels
{
    [QueryProperty("MessageID", "MessageID")]
    public partial class MessageViewModel : BaseViewModelGen
    {
        [ObservableProperty]
        MessageDisplay _messageItem;
        /// <summary>
        /// Holds the record read from the database; it is a separate object from MessageItem, so
        /// marking a message "Read" updates both.
        /// </summary>
        Message _message;
        IMapper _mapper;
        /// <summary>
        /// Filled by Shell navigation from the query string; CheckQuery does nothing while it is
        /// empty.
        /// </summary>
        public string MessageID { get; set; }

        private readonly IMessageDatabase _messageDB;
        private readonly Code.IServicesClient _servicesClient;
        private readonly FindObjectViewModel _findObject;
        private System.Timers.Timer timerShowStatus;
        [ObservableProperty]
        string _statusInfo;
        [ObservableProperty]
        bool _showStatus;

        public MessageViewModel(IMessageDatabase messageDatabase, Code.IServicesClient service, FindObjectViewModel findObject)
        {
            _servicesClient = service;
            _messageDB = messageDatabase;
            _findObject = findObject;
            _mapper = ConfigureAutomapper();

            // Started in the constructor, so the first tick clears the status even when nothing
            // was shown. Elapsed fires on a thread-pool thread.
            timerShowStatus = new System.Timers.Timer(TimeSpan.FromSeconds(30).TotalMilliseconds);
            this.timerShowStatus.Elapsed += new System.Timers.ElapsedEventHandler(TimerShowStatus_Elapsed);
            timerShowStatus.Enabled = true;
        }

        private void TimerShowStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            StatusInfo = "";
            ShowStatus = false;
            // Stopping here makes each status display a single 30-second interval.
            timerShowStatus.Stop();
        }

        void setStatus(string status)
        {
            StatusInfo = status;
            ShowStatus = true;
            // Stop first, so a running timer starts its 30 seconds over for the new status.
            timerShowStatus.Stop();
            timerShowStatus.Start();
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

        async Task getMessage()
        {
            _message = await _messageDB.GetItemAsync(MessageID);
            MessageItem = _mapper.Map<MessageDisplay>(_message);
        }
        /// <summary>
        /// Requires MessageID to be set first.
        /// </summary>
        public async Task CheckQuery()
        {
            if (!string.IsNullOrEmpty(MessageID))
            {
                Log.Debug("Message {MessageID}", MessageID);
                await getMessage();
                bool downloadOK = false;
                // The non-short-circuit | evaluates both checks; the whole condition is true when
                // the status is neither "Read" nor "Done".
                if (!(_message.Status.Equals("Read")|_message.Status.Equals("Done")))
                {
                    if (_message.ToDownload)
                    {
                        CommissionObjectWithName comObj = new CommissionObjectWithName();
                        comObj.CommissionObjectID = _message.CommissionObjectID;
                        _findObject.SelectedItem = comObj;
                        // Queued on the main thread and not awaited, so CheckQuery returns before
                        // the download ends and downloadOK is only set inside the lambda.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            downloadOK = await _findObject.DownloadObject(MessageID);
                            if (downloadOK)
                            {
                                // Reloads the message from the database so that MessageItem
                                // reflects what was stored after the download, then re-evaluates
                                // GoToObject.
                                await downloadCompleted();
                            }                            
                        });
                        
                    }
                    else
                    {
                        // Both copies are updated so the screen and the stored record agree before
                        // the status is posted.
                        _message.Status = "Read";
                        MessageItem.Status = "Read";
                        await _messageDB.AddItemAsync(_message);
                        await _servicesClient.PostMessageStatusAsync(_message);
                    }
                }
                else
                {
                    GoToObjectCommand.NotifyCanExecuteChanged();
                }
            }
        }

        async Task downloadCompleted()
        {
            await getMessage();
            GoToObjectCommand.NotifyCanExecuteChanged();
            setStatus("Pobrano obiekt z wiadomości");
        }

        [RelayCommand]
        public async Task Delete()
        {
            if (await Application.Current.MainPage.DisplayAlert("Wiadomość", "Na pewno usunąc tą wiadomość?", "Tak", "Nie"))
            {
                Log.Information("Użytkownik {UserId} potwierdził usuwanie wiadomości {messageId}", Settings.CurrentUser.UserID, MessageItem.MessageID);
                try
                {
                    // The status is set on the display item first, so the mapping copies it into
                    // the stored Message.
                    MessageItem.Status = "Deleted";
                    var msg = _mapper.Map<Message>(MessageItem);
                    await _messageDB.AddItemAsync(msg);
                    await _servicesClient.PostMessageStatusAsync(msg);
                }
                catch (Exception e)
                {
                    Log.Error(e, "[MessageVM.Delete]");
                    await Application.Current.MainPage.DisplayAlert("Wiadomość", "Nie udało się usunąć wiadomości", "OK");
                    return;
                }               
                // The page closes once the status is stored and posted.
                await Shell.Current.GoToAsync("..");
            }
        }

        [RelayCommand(CanExecute = nameof(canGoToObject))]
        public async Task GoToObject()
        {
            // The data service is resolved on each call; null means the object is not in the local
            // database.
            CommissionObject commissionObject = await Startup.ServiceProvider.GetRequiredService<IDataCommissionObject>().GetItemAsync(MessageItem.CommissionObjectID);
            if (commissionObject == null)
            {
                await Application.Current.MainPage.DisplayAlert("Wiadomość", "Brak obiektu w bazie", "OK");
                return;
            }
            if (commissionObject.IsDone)
            {
                await Application.Current.MainPage.DisplayAlert("Wiadomość", "Obiekt już zrealizowany", "OK");
                return;
            }
            string query = "AddPicturePage?ObjectID=" + MessageItem.CommissionObjectID.ToString();
            await Shell.Current.GoToAsync(query);
        }

        bool canGoToObject()
        {
            if (MessageItem != null && MessageItem.ToDownload && MessageItem.Status.Equals("Done"))
            {
                return true;
            }
            return false;
        }
    }
}
