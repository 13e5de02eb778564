/*
 * Base for view models built with the MVVM Toolkit source generators. The ObservableProperty
 * fields become notifying IsBusy, IsRefreshing and Title properties, and Back becomes BackCommand,
 * which goes up one Shell level. It also offers a flag for the Przodek production setting and a
 * toast helper.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace selrorex.ViewModels
{
    public partial class BaseViewModelGen : ObservableObject
    {
        [ObservableProperty]
        bool isBusy;

        [ObservableProperty]
        bool isRefreshing;

        [ObservableProperty]
        string title = string.Empty;

        [RelayCommand]
        async Task Back()
        {
            await Shell.Current.GoToAsync($"..");
        }
        public bool IsApiTest
        {
            get
            {
                // True only when Settings.Production equals EnumProd.Przodek; every other value
                // gives false.
                if (Settings.Production == EnumProd.Przodek)
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// duration is in seconds, so 3 shows the dark red message on a white background for three
        /// seconds.
        /// </summary>
        public async Task ShowToast(string message, int duration)
        {
            var opt = new ToastOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = Color.DarkRed,
                    Message = message,
                },
                BackgroundColor = Color.White,
                Duration = TimeSpan.FromSeconds(duration),
            };

            await Application.Current.MainPage.DisplayToastAsync(opt);
        }
    }
}
