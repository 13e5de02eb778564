/*
 * Backs the logs page. Refresh lists the files matching selrorex-*.log in the local application
 * data folder, newest write first, and loads the text of the newest file into LogText.
 * IsRefreshing is set for the whole run and cleared in finally. Any failure is logged rather than
 * thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;

namespace selrorex.ViewModels
{
    /// <summary>
    /// The log files Serilog writes (see Startup.CreateLogger) and the newest one's text.
    /// </summary>
    public partial class LogsViewModel : BaseViewModelGen
    {
        [ObservableProperty]
        ObservableCollection<string> logFiles;

        [ObservableProperty]
        string logText;

        public LogsViewModel()
        {
            Title = "Logi";
        }

        [RelayCommand]
        public async Task Refresh()
        {
            IsRefreshing = true;
            try
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The read below takes files[0], so it depends on this newest-first order.
                var files = new DirectoryInfo(folder).GetFiles("selrorex-*.log").OrderByDescending(f => f.LastWriteTime).ToList();
                LogFiles = new ObservableCollection<string>(files.Select(f => f.Name));
                // With no matching files, LogText keeps whatever text it held before.
                if (files.Count > 0)
                {
                    // The logger keeps the file open, so it is read with FileShare.ReadWrite.
                    using var stream = new FileStream(files[0].FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using var reader = new StreamReader(stream);
                    LogText = await reader.ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Logs.Refresh");
            }
            finally
            {
                IsRefreshing = false;
            }
        }
    }
}
