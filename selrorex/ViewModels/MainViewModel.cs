/*
 * Menu view model whose command navigates Shell to a route string. It registers with the
 * weak-reference messenger at construction, so each NewMessageMessage replaces MessageCount, which
 * starts as "0".
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using selrorex.Messages;
using Serilog;
using Xamarin.Forms;

namespace selrorex.ViewModels
{
    /// <summary>
    /// The main menu; the unread count comes from NewMessageMessage.
    /// </summary>
    public partial class MainViewModel : BaseViewModelGen, IRecipient<NewMessageMessage>
    {
        [ObservableProperty]
        string messageCount = "0";

        public MainViewModel()
        {
            Title = "Menu";
            WeakReferenceMessenger.Default.Register(this);
        }

        [RelayCommand]
        async Task Navigate(string route)
        {
            Log.Debug("Menu {Route}", route);
            await Shell.Current.GoToAsync(route);
        }

        public void Receive(NewMessageMessage message)
        {
            // A message may arrive on any thread, so the bound property is set on the main thread.
            Device.BeginInvokeOnMainThread(() => MessageCount = message.Value);
        }
    }
}
