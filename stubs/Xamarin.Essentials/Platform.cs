// Stand-in for Xamarin.Essentials Platform, MainThread, Browser and Launcher on the stand-in phone:
// the main thread is Xamarin.Forms' main loop, and an opened address is shown on the screen
// (DeviceScreen.Shown for the phone launcher, the console when nobody listens).
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials;

public static class Platform
{
    internal static Assembly? App;

    /// <summary>Called by the head's MainActivity; the activity's assembly is the installed app.</summary>
    public static void Init(Android.App.Activity activity, Android.OS.Bundle? bundle) => App = activity.GetType().Assembly;
}

public static class MainThread
{
    public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
}

/// <summary>Only in the stand-in: what the device shows outside the app (browser, other apps).</summary>
public static class DeviceScreen
{
    public static event Action<string>? Shown;

    internal static Task Show(string text)
    {
        if (Shown != null) Shown(text);
        else Console.WriteLine(text);
        return Task.CompletedTask;
    }
}

public static class Browser
{
    public static Task OpenAsync(string uri) => DeviceScreen.Show("Przeglądarka: " + uri);
}

public static class Launcher
{
    public static Task OpenAsync(string uri) => DeviceScreen.Show("Otwieram: " + uri);

    public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
}
