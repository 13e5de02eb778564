/*
 * Backs the about screen. It exposes the app version and build from Xamarin.Essentials version
 * tracking. Its generated relay commands navigate through Shell to the logs and problem-report
 * pages, or open a link passed in as the command parameter.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using CommunityToolkit.Mvvm.Input;

namespace selrorex.ViewModels
{
    public partial class AboutProgramViewModel: BaseViewModelGen
    {
        public AboutProgramViewModel()
        {
            Title = "O programie";
        }

        public String Version
        {
            get => VersionTracking.CurrentVersion;
        }

        public String Build
        {
            get => VersionTracking.CurrentBuild;
        }

        [RelayCommand]
        async Task Logs()
        {
            await Shell.Current.GoToAsync(nameof(Views.LogsPage));
        }

        [RelayCommand]
        async Task SendProblem()
        {
            await Shell.Current.GoToAsync(nameof(Views.ProblemPage));
        }

        [RelayCommand]
        async Task OpenUrl(string url)
        {
            // A blank or missing link is ignored, so the launcher is never called with an empty
            // URI.
            if (!String.IsNullOrWhiteSpace(url))
            {
                await Xamarin.Essentials.Launcher.OpenAsync(url);
            }
        }
    }
}
