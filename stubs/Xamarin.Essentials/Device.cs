// Stand-in for Xamarin.Essentials DeviceInfo, DeviceDisplay, VersionTracking and Connectivity: the
// stand-in phone is a virtual Android 13 phone played by this machine; its network is the machine's.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials;

public static class DeviceInfo
{
    public static DevicePlatform Platform => DevicePlatform.Android;
    public static string VersionString => "13";
    public static Version Version => new Version(13, 0);
    public static DeviceType DeviceType => DeviceType.Virtual;
    public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    public static string Manufacturer => RuntimeInformation.OSDescription;
    public static string Model => Environment.MachineName;
}

public readonly struct DevicePlatform : IEquatable<DevicePlatform>
{
    readonly string name;
    DevicePlatform(string name) => this.name = name;

    public static DevicePlatform Android { get; } = new DevicePlatform("Android");

    public bool Equals(DevicePlatform other) => name == other.name;
    public override bool Equals(object? obj) => obj is DevicePlatform p && Equals(p);
    public override int GetHashCode() => name?.GetHashCode() ?? 0;
    public override string ToString() => name ?? "";
    public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
    public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
}

public readonly struct DeviceIdiom
{
    readonly string name;
    DeviceIdiom(string name) => this.name = name;

    public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

    public override string ToString() => name ?? "";
}

public enum DeviceType { Unknown = 0, Physical = 1, Virtual = 2 }

public static class DeviceDisplay
{
    public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2400);
}

public readonly struct DisplayInfo
{
    public DisplayInfo(double width, double height) { Width = width; Height = height; }

    public double Width { get; }
    public double Height { get; }
}

/// <summary>The installed app's version: the assembly of the activity given to Platform.Init
/// (else the entry assembly); versionName is Major.Minor.Build, versionCode the Revision.</summary>
public static class VersionTracking
{
    static Version AppVersion => (Platform.App ?? Assembly.GetEntryAssembly())?.GetName().Version ?? new Version(1, 0, 0, 0);

    public static string CurrentVersion => AppVersion.ToString(3);
    public static string CurrentBuild => Math.Max(AppVersion.Revision, 0).ToString();
}

public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

public static class Connectivity
{
    /// <summary>Internet when an interface besides loopback is up, else None;
    /// SELROREX_DEVICE_OFFLINE=1 in the environment turns the network off (read on each call).</summary>
    public static NetworkAccess NetworkAccess =>
        Environment.GetEnvironmentVariable("SELROREX_DEVICE_OFFLINE") == "1" ? NetworkAccess.None
        : NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
            && n.NetworkInterfaceType != NetworkInterfaceType.Loopback) ? NetworkAccess.Internet
        : NetworkAccess.None;
}
