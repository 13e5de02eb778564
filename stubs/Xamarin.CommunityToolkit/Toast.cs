// Stand-in for the toast of the Xamarin.CommunityToolkit package: the toast goes to the
// stand-in screen (console, Serilog) and to ToastScreen.ToastShown for the phone launcher.
using System;
using System.Threading.Tasks;
using Serilog;
using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Core
{
    public static class ToastScreen
    {
        /// <summary>Raised with the message text of every toast shown.</summary>
        public static event Action<string>? ToastShown;

        internal static void Show(string message)
        {
            Console.WriteLine($"[Komunikat] {message}");
            Log.Information("Toast: {Message:l}", message);
            ToastShown?.Invoke(message);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class VisualElementExtension
    {
        public static Task DisplayToastAsync(this VisualElement element, ToastOptions options)
        {
            ToastScreen.Show(options.MessageOptions?.Message ?? string.Empty);
            return Task.CompletedTask;
        }
    }
}
