// The start a phone makes: the launcher creates the head's MainLauncher activity, whose OnCreate
// loads App, and the Shell shows LoginPage.
// The app keeps static state (Startup.ServiceProvider, Settings, Application.Current, Shell.Current,
// Device.PlatformServices, its message timer), so tests that start it run one at a time in the
// BackOffice collection (which also points the app at the back-office stand-in). Each test starts a
// fresh app with PhoneSession: its own data folder (XDG_DATA_HOME, which .NET reads on every
// LocalApplicationData lookup) and main loop; Dispose stops the loop and puts the folder back.
// Settings' own static fields (CurrentUser and the like) are not reset between two starts.
using System;
using System.IO;
using Launcher;
using selrorex.Views;
using Xunit;

namespace selrorex.Tests;

public sealed class PhoneSession : IDisposable
{
    readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public string DataDir { get; } = Directory.CreateTempSubdirectory("selrorex-phone-").FullName;
    public Phone Phone { get; } = new();

    public PhoneSession()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
        Phone.Start();
    }

    public void Dispose()
    {
        Phone.Dispose();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
        try { Directory.Delete(DataDir, recursive: true); } catch (IOException) { } // the log file may still be open
    }
}

[Collection(BackOfficeCollection.Name)]
public class StartTests
{
    [Fact]
    public void MainActivity_starts_the_app_on_LoginPage()
    {
        using var session = new PhoneSession();

        Assert.IsType<LoginPage>(session.Phone.CurrentPage);
        Assert.Contains("[button] Zaloguj", session.Phone.Screen());
        Assert.Contains(new ShownItem("page", "Logowanie (LoginPage)"), session.Phone.Shown);
        Assert.NotEmpty(Directory.GetFiles(session.DataDir, "*", SearchOption.AllDirectories));
    }
}
