/*
 * Each time the page appears, it logs a debug entry and, if a binding context is set, has its view
 * model run two checks in order.
 */
using selrorex.ViewModels;
using Serilog;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ExifLibrary;

namespace selrorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPicturePage : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Log.Debug("Dodaj zdjęcie");
            if (this.BindingContext != null)
            {
                AddPictureViewModel context = this.BindingContext as AddPictureViewModel;

                // CheckQuery starts only after CheckGetPhotoVisible has finished, because each
                // call is awaited in turn.
                await context.CheckGetPhotoVisible();
                await context.CheckQuery();
            }
        }
    }
}
