/*
 * A minimal view model whose one command opens a fixed web page in the browser; it holds no other
 * state.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using CommunityToolkit.Mvvm.ComponentModel;

namespace selrorex.ViewModels
{
    public class AboutViewModel : ObservableObject
    {
        public AboutViewModel()
        {
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://aka.ms/xamarin-quickstart"));
        }

        public ICommand OpenWebCommand { get; }

    }
}
