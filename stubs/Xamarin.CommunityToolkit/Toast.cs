// Stand-in for the toast of the Xamarin.CommunityToolkit package: the toast goes to the
// log and to ToastScreen.ToastShown for the phone launcher (the console when nobody listens).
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
            Log.Information("Toast: {Message:l}", message);
            if (ToastShown != null) ToastShown(message);
            else Console.WriteLine($"[Komunikat] {message}");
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
