// Start, login, factory reset, main menu and settings, driven through the launcher's Phone as an
// installer taps them, against the back-office stand-in (seed users jkowalski/haslo1, anowak/haslo2).
// The app database is SelrorexApp.db3, the data database Selrorex_<user>.db3 (SelrorexTest_ for the
// test base), both in the phone's LocalApplicationData (PhoneSession.DataDir).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Launcher;
using selrorex.Models;
using selrorex.Views;
using SQLite;
using Xunit;
using FormsLog = Xamarin.Forms.Internals.Log;

namespace selrorex.Tests;

/// <summary>
/// Helpers for tests that restart the app on the same phone data or read its SQLite files directly.
/// </summary>
static class Installer
{
    /// <summary>The app started again on the same phone data (XDG_DATA_HOME of the running session).</summary>
    public static Phone Restart()
    {
        // FreshProcess runs before the new Phone is built and started. Callers dispose the
        // returned Phone, as the tests do with using.
        PhoneSession.FreshProcess();
        var phone = new Phone();
        phone.Start();
        return phone;
    }

    /// <summary>
    /// Opens its own SQLiteConnection on the named file in dataDir and reads every row of table T.
    /// The connection closes when the method returns, before the caller inspects the rows.
    /// </summary>
    public static List<T> Rows<T>(string dataDir, string file) where T : new()
    {
        using var db = new SQLiteConnection(Path.Combine(dataDir, file));
        return db.Table<T>().ToList();
    }
}

[Collection(BackOfficeCollection.Name)]
public class LoginTests
{
    [Fact]
    public void Login_checks_user_and_password_and_a_restart_uses_the_stored_login()
    {
        using var session = new PhoneSession();
        var phone = session.Phone;
        Assert.IsType<LoginPage>(phone.CurrentPage); // no stored user

        // An empty form and a wrong password each raise their own alert, and the phone stays on
        // LoginPage.
        phone.Tap("Zaloguj");
        Assert.Equal("Brak użytkownika lub hasła", phone.OpenAlert.Message);
        phone.Answer(true);
        phone.Type("Użytkownik", "jkowalski");
        phone.Type("Hasło", "zle-haslo");
        phone.Tap("Zaloguj");
        Assert.Equal("Błędny login lub hasło", phone.OpenAlert.Message);
        phone.Answer(true);
        Assert.IsType<LoginPage>(phone.CurrentPage);

        PhoneSession.LogIn(phone);
        Assert.IsType<MainPage>(phone.CurrentPage);
        var login = Installer.Rows<UserLogin>(session.DataDir, "SelrorexApp.db3").Single();
        // The stored login keeps the password and Production 1 next to a non-empty token. The
        // later restarts reuse this login.
        Assert.Equal(("jkowalski", "haslo1", 1), (login.UserID, login.Password, login.Production));
        Assert.False(string.IsNullOrEmpty(login.Token));
        var settings = Installer.Rows<SettingModel>(session.DataDir, "Selrorex_jkowalski.db3");
        // Signing in fills the user's production data database with settings from the back office.
        Assert.Contains(settings, s => s.KeyCode == "PHOTO_TARGET_WIDTH" && s.SettingValue == "1024");
        // The first Phone is disposed before Installer.Restart starts another on the same data.
        // The session's using still covers its folder.
        phone.Dispose();

        // Under two hours old: straight to MainPage on the stored token.
        using (var again = Installer.Restart())
        {
            Assert.IsType<MainPage>(again.CurrentPage);
            // The token is unchanged, so the restart did not log in again.
            Assert.Equal(login.Token, Installer.Rows<UserLogin>(session.DataDir, "SelrorexApp.db3").Single().Token);
        }

        // Older: MainPage again, after a silent login with the stored password.
        using (var db = new SQLiteConnection(Path.Combine(session.DataDir, "SelrorexApp.db3")))
        {
            // Three hours back puts LastLogin past the two-hour limit. db.Update writes the row
            // back to SelrorexApp.db3.
            login.LastLogin = DateTimeOffset.Now.AddHours(-3);
            db.Update(login);
        }
        using (var later = Installer.Restart())
        {
            Assert.IsType<MainPage>(later.CurrentPage);
            var renewed = Installer.Rows<UserLogin>(session.DataDir, "SelrorexApp.db3").Single();
            // A new token and a LastLogin within the last five minutes show that the silent login
            // took place.
            Assert.NotEqual(login.Token, renewed.Token);
            Assert.True(renewed.LastLogin > DateTimeOffset.Now.AddMinutes(-5));
        }
    }

    [Fact]
    public void MainPage_opens_every_page_and_shows_the_unread_count()
    {
        var bindingErrors = new List<string>();
        // Only Binding-category messages from the Xamarin.Forms log are collected, and the list is
        // touched only under its lock.
        var listener = new Xamarin.Forms.Internals.DelegateLogListener((category, message) => { if (category == "Binding") lock (bindingErrors) bindingErrors.Add(message); });
        FormsLog.Listeners.Add(listener);
        try
        {
            using var session = PhoneSession.SignedIn();
            var phone = session.Phone;
            Assert.Contains("[button] Wiadomości (3)", phone.Screen());

            // Each pair is a menu button and the page type it must open. Back must always return
            // to MainPage.
            foreach (var (button, page) in new[] { ("Synchronizacja", typeof(SyncPage)), ("Dodaj zdjęcie", typeof(AddPicturePage)),
                ("Znajdź obiekt", typeof(FindObjectPage)), ("Wiadomości (3)", typeof(MessageListPage)), ("Magazyn", typeof(StorePage)),
                ("Statystyki", typeof(StatPage)), ("Klienci", typeof(CustomerListPage)), ("Ustawienia", typeof(SettingsPage)),
                ("O programie", typeof(AboutProgramPage)) })
            {
                phone.Tap(button);
                Assert.IsType(page, phone.CurrentPage);
                if (phone.OpenAlert != null)
                    phone.Answer(false); // the add-picture page offers a sync while the data base is empty
                phone.Back();
                Assert.IsType<MainPage>(phone.CurrentPage);
            }
            PhoneSession.NoErrors(phone);
            lock (bindingErrors)
                Assert.Empty(bindingErrors);
        }
        finally
        {
            // Removing the listener in finally keeps it from collecting into this list after the
            // test ends, even when an assertion fails.
            FormsLog.Listeners.Remove(listener);
        }
    }

    [Fact]
    public void Settings_switch_the_base_and_log_out_and_factory_reset_empties_the_data()
    {
        using var session = new PhoneSession();
        var phone = session.Phone;
        // The test base is chosen before logging in, so only SelrorexTest_jkowalski.db3 is created
        // and the production file is absent.
        phone.Toggle("Baza testowa");
        PhoneSession.LogIn(phone);
        Assert.IsType<MainPage>(phone.CurrentPage);
        Assert.NotEmpty(Installer.Rows<SettingModel>(session.DataDir, "SelrorexTest_jkowalski.db3"));
        Assert.False(File.Exists(Path.Combine(session.DataDir, "Selrorex_jkowalski.db3")));

        phone.Tap("Ustawienia");
        Assert.Contains("[picker] Wybierz bazę danych: Baza testowa (", phone.Screen());
        phone.Tap("Sprawdź uprawnienia aplikacji");
        Assert.Equal("Wszystkie uprawnienia nadane.", phone.OpenAlert.Message);
        phone.Answer(true);
        // Switching back to the production base and saving logs the user out. The user name stays
        // filled in, the token is cleared and Production becomes 1.
        phone.Pick("Wybierz bazę danych", "Baza produkcyjna");
        phone.Tap("Zapisz");
        Assert.IsType<LoginPage>(phone.CurrentPage);
        Assert.Contains("[entry] Użytkownik: \"jkowalski\"", phone.Screen());
        var login = Installer.Rows<UserLogin>(session.DataDir, "SelrorexApp.db3").Single();
        Assert.Equal((null, 1), (login.Token, login.Production));

        PhoneSession.LogIn(phone);
        // Logging in on production downloads the user's messages into Selrorex_jkowalski.db3.
        Assert.NotEmpty(Installer.Rows<Message>(session.DataDir, "Selrorex_jkowalski.db3"));
        phone.Tap("Ustawienia");
        phone.Tap("Wyloguj");
        Assert.IsType<LoginPage>(phone.CurrentPage);
        Assert.Null(Installer.Rows<UserLogin>(session.DataDir, "SelrorexApp.db3").Single().Token);

        // The test base is switched on before the reset, so the reset must turn it off again. The
        // reset empties the production data database but leaves the test-base file's settings in
        // place.
        phone.Toggle("Baza testowa");
        phone.Tap("Przywróć ustawienia");
        Assert.Contains(new ShownItem("toast", "Ustawienia przywrócone"), phone.Shown);
        Assert.Contains("[switch] Baza testowa: off", phone.Screen());
        Assert.Empty(Installer.Rows<Message>(session.DataDir, "Selrorex_jkowalski.db3"));
        Assert.Empty(Installer.Rows<SettingModel>(session.DataDir, "Selrorex_jkowalski.db3"));
        Assert.NotEmpty(Installer.Rows<SettingModel>(session.DataDir, "SelrorexTest_jkowalski.db3"));
    }
}
