/*
 * Boots the app in order: it builds the service provider from both registration sets, publishes it
 * through the static ServiceProvider, starts Serilog file logging, initializes SQLite, then starts
 * polling for new messages. ServiceProvider must be set before the database and message steps,
 * because they and Settings.CommisionDB resolve services through it. Each timer tick hands its
 * check to the thread pool. A busy flag skips ticks while a check is still running, and the sound
 * and alert are sent to the main thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Timer = System.Timers.Timer;
using CommunityToolkit.Mvvm.Messaging;
using selrorex.Messages;
using System.Timers;
using Plugin.SimpleAudioPlayer;
using selrorex.ViewModels;
using System.Reflection;
using selrorex.Services;
using Serilog;
using System.Text;
using Xamarin.Forms;

namespace selrorex
{
    public static class Startup
    {
        /// <summary>
        /// When true, ticks return at once without checking, but the timer keeps running.
        /// </summary>
        public static bool DoNotCheckMail;
        public static Timer TimerCheckMessages;
        /// <summary>
        /// Set when a tick queues a check and cleared in that check's finally block, so a slow
        /// check makes later ticks return instead of overlapping.
        /// </summary>
        private static bool isTimerBusy = false;  // Powinna być wartość boolean


        public static IServiceProvider ServiceProvider { get; set; }


        public static async Task<IServiceProvider> Init(Action<IServiceCollection> addPlatformServices = null)
        {
            IServiceCollection services = new ServiceCollection();
            services = services.ConfigureServices(addPlatformServices);
            services = services.ConfigureViewModels();
            var serviceProvider = services.BuildServiceProvider();
            // Assigned before the database Init calls and CheckMessages, which reach services only
            // through this property.
            ServiceProvider = serviceProvider;
            
            CreateLogger();
          
            await serviceProvider.GetService<ISqLiteDatabase>().Init();
            await serviceProvider.GetService<ISqLiteDatabase>().InitDB();
            
            await CheckMessages();

            return serviceProvider;
        }


        /// <summary>
        /// Writes daily rolling files named from the "selrorex-" base in local application data. A
        /// file rolls early at 1073741824 bytes (1 GiB), and at most 31 files are kept.
        /// </summary>
        public static void CreateLogger()
        {
            // Konfiguracja loggera
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "selrorex-.log"),
                    rollingInterval: RollingInterval.Day,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 31,
                    encoding: Encoding.UTF8
                    )
                .CreateLogger();


            Log.Information("Log startup");
        }



        public static async Task CheckMessages()
        {
            // The setting is in seconds with 60 passed as the fallback, so 60 becomes a 60000 ms
            // interval. The Timer constructor throws for zero or negative values.
            var messageCheckInterval = (int)await ServiceProvider.GetService<ISettingDatabase>().GetValue("MESSAGE_CHECK_INTERVAL", 60);

            // Zatrzymanie i zwolnienie wcześniejszego TimerCheckMessages, jeśli istnieje
            if (TimerCheckMessages != null)
            {
                // Stopping the previous timer means a repeated call leaves only one timer polling.
                TimerCheckMessages.Stop();
                TimerCheckMessages = null;
            }

            // Publishes a count of "0" before the first check runs.
            WeakReferenceMessenger.Default.Send(new NewMessageMessage("0"));
            // Obsługa pierwszego uruchomienia timer 
            TimerCheckMessages_Elapsed(null, null);

            // The first check was just run by hand, so the timer's first tick comes one full
            // interval later.
            TimerCheckMessages = new Timer(TimeSpan.FromSeconds(messageCheckInterval).TotalMilliseconds);
            TimerCheckMessages.Elapsed += TimerCheckMessages_Elapsed;
            TimerCheckMessages.Enabled = true;  // Upewnij się, że timer jest włączony
            TimerCheckMessages.Start();
        }

        private static void TimerCheckMessages_Elapsed(object sender, ElapsedEventArgs e)
        {
            // wychodzimy gdy timer nadal nie zakończył zadań w poprzednim rozruchu
            if (isTimerBusy | DoNotCheckMail)
                return;

            // Set on the timer thread before the task is queued, so the next tick sees it even if
            // the task has not started.
            isTimerBusy = true;

            Log.Debug($"zatrzymany TimerCheckMessages");

            // Uruchamiamy proces asynchronicznie bez blokowania pętli zdarzeń
            _ = Task.Run(async () =>
            {
                try
                {
                    Log.Debug("Sprawdzam wiadomości w tlle");
                    // The view model is a singleton, so every tick uses the same instance; only a
                    // positive count leads to the message, the sound and the alert.
                    var count = await ServiceProvider.GetService<MessageListViewModel>().CheckNewMessages();

                    if (count > 0)
                    {
                        Log.Debug("Odebrano wiadomość {Count}", count);
                        WeakReferenceMessenger.Default.Send(new NewMessageMessage(count.ToString()));
                        // The sound and alert touch the UI, so they run on the main thread.
                        // isTimerBusy is cleared without waiting for the alert to be dismissed.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            PlayNotificationSound();
                            await Shell.Current.DisplayAlert("Wiadomość", "Masz wiadomość", "Ok");
                        });
                    }

                    Log.Debug($"uruchomiony TimerCheckMessages");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "TimerCheckMessages_Elapsed");
                }
                finally
                {
                    isTimerBusy = false;
                }
            });

        }

        /// <summary>
        /// Loads the embedded WAV from the App type's assembly into the shared player and plays it;
        /// a missing resource returns silently.
        /// </summary>
        public static void PlayNotificationSound()
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;

            Stream stream = assembly.GetManifestResourceStream("selrorex.Resources.Sounds.positive-notification.wav");
            if (stream == null)
                return;
            
            var player = CrossSimpleAudioPlayer.Current;

            player.Load(stream);
            player.Play();
        }
    }
}
