// The start a phone makes: the launcher creates the head's MainLauncher activity, whose OnCreate
// loads App, and the Shell shows LoginPage.
// The app keeps static state (Startup.ServiceProvider, Settings, Application.Current, Shell.Current,
// Device.PlatformServices, its message timer), so tests that start it run one at a time in the
// BackOffice collection (which also points the app at the back-office stand-in). Each test starts a
// fresh app with PhoneSession: its own data folder (XDG_DATA_HOME, which .NET reads on every
// LocalApplicationData lookup) and main loop; Dispose stops the loop and puts the folder back.
// Each start also gets a fresh back-office stand-in and Settings' statics set back as in a new process.
using System;
using System.IO;
using CommunityToolkit.Mvvm.Messaging;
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
        BackOfficeFixture.Current?.Restart();
        FreshProcess();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
        Phone.Start();
    }

    /// <summary>A new process starts with these statics; the tests share one, so they are set back.</summary>
    public static void FreshProcess()
    {
        Settings.Production = 1;
        Settings.ReLogin = false;
        Settings.LoginRequired = false;
        Settings.CurrentUser = null;
        Startup.DoNotCheckMail = false;
    }

    /// <summary>Logs in on LoginPage and answers the "Masz wiadomość" alert of the message check that follows.</summary>
    public static void LogIn(Phone phone, string user = "jkowalski", string password = "haslo1")
    {
        phone.Type("Użytkownik", user);
        phone.Type("Hasło", password);
        phone.Tap("Zaloguj");
        phone.WaitUntil(() => phone.OpenAlert?.Message == "Masz wiadomość" && phone.CurrentPage is MainPage);
        phone.Answer(true);
    }

    /// <summary>Nothing the app showed was an error.</summary>
    public static void NoErrors(Phone phone) => Assert.DoesNotContain(phone.Shown, item => item.Kind == "error");

    /// <summary>A fresh phone logged in (LogIn) and, if asked, with the user's jobs downloaded on SyncPage, back on MainPage.</summary>
    public static PhoneSession SignedIn(string user = "jkowalski", string password = "haslo1", bool downloadJobs = false)
    {
        var session = new PhoneSession();
        try
        {
            var phone = session.Phone;
            LogIn(phone, user, password);
            if (downloadJobs)
            {
                phone.Tap("Synchronizacja");
                phone.Tap("Pobierz zlecenia");
                phone.Back();
            }
            return session;
        }
        catch
        {
            session.Dispose(); // as the test's using would have
            throw;
        }
    }

    public void Dispose()
    {
        // What the end of the app's process would stop: its message timer and its messenger recipients.
        Startup.TimerCheckMessages?.Stop();
        WeakReferenceMessenger.Default.Reset();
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
