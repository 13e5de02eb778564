// Messages: the background check at login, the message list and page, remote commands.
// Seed: jkowalski has plain messages 2001, 2002, 2003 (ToDownload of site 1006) and commands 2004 SENDLOG,
// 2005 SENDALL, 2006 SENDDB, 2007 SENDPHOTOS (unknown). Each app start gets a fresh back office, and the
// phone fetches every message and reports each as Sent before anything else.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Launcher;
using selrorex.Services;
using selrorex.ViewModels;
using selrorex.Views;
using Xunit;

namespace selrorex.Tests;

static class MessageSteps
{
    /// <summary>The message statuses the back office holds for the user.</summary>
    public static Dictionary<string, string> ServerStatuses(BackOfficeFixture backOffice, string user = "jkowalski", string password = "haslo1")
    {
        using var http = new HttpClient { BaseAddress = new Uri(backOffice.Url) };
        JsonNode Post(string path, object body) =>
            JsonNode.Parse(http.PostAsJsonAsync(path, body).Result.Content.ReadAsStringAsync().Result);
        http.DefaultRequestHeaders.Add("Authorization", "Bearer " + Post("/api/user", new { UserID = user, Password = password })["Token"]);
        return Post("/api/MOBILE_GET_MESSAGE", new { UserID = user, LastDate = "2000-01-01" }).AsArray()
            .ToDictionary(m => (string)m["MessageID"], m => (string)m["Status"]);
    }

    /// <summary>Off the main loop only: the database's awaits come back to it.</summary>
    public static string LocalStatus(string messageId) =>
        App.GetService<IMessageDatabase>().GetItemAsync(messageId).Result?.Status;

    /// <summary>The app's log (the file is still open for writing).</summary>
    public static string AppLog(PhoneSession session) => string.Concat(Directory.GetFiles(session.DataDir, "selrorex-*.log").Select(file =>
    {
        using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }));

    /// <summary>Waits for work the app does off the main loop (uploads, status reports).</summary>
    public static void WaitFor(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(30);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("Condition not met in time.");
            System.Threading.Thread.Sleep(50);
        }
    }

    public static bool Enabled(Phone phone, string button) =>
        phone.Screen().Split('\n').Any(line => line.TrimEnd().EndsWith("[button] " + button));
}

[Collection(BackOfficeCollection.Name)]
public class MessageTests
{
    readonly BackOfficeFixture backOffice;

    public MessageTests(BackOfficeFixture backOffice)
    {
        this.backOffice = backOffice;
    }

    [Fact]
    public void Check_at_login_counts_new_messages_plays_the_sound_and_reports_them_Sent()
    {
        using var session = PhoneSession.SignedIn();

        Assert.Contains("[button] Wiadomości (3)", session.Phone.Screen());
        Assert.Contains("Odtwarzam dźwięk: 1 kanał, 8000 Hz", MessageSteps.AppLog(session));
        Assert.Equal("Sent", MessageSteps.LocalStatus("2001"));
        Assert.Equal("Sent", MessageSteps.ServerStatuses(backOffice)["2001"]);
    }

    [Fact]
    public void List_fetches_newer_messages_reads_one_and_deletes_it_only_once_read()
    {
        using var session = PhoneSession.SignedIn();
        var phone = session.Phone;
        // Opening the list fetches only what is newer than the newest stored message: 2003-2007 come
        // again, the older 2001 keeps its local status.
        var messages = (MessageDatabase)App.GetService<IMessageDatabase>();
        messages.db.ExecuteAsync("DELETE FROM Message WHERE MessageID > ?", "2002").Wait();
        var first = messages.GetItemAsync("2001").Result;
        first.Status = "Read";
        messages.AddItemAsync(first).Wait();
        phone.Tap("Wiadomości (3)");
        phone.WaitUntil(() => phone.CurrentPage is MessageListPage page && ((MessageListViewModel)page.BindingContext).MessageItems?.Count == 3);
        Assert.Equal(("Sent", "Read"), (MessageSteps.LocalStatus("2003"), MessageSteps.LocalStatus("2001")));

        phone.Select("Przypomnienie");
        Assert.Contains("[button] Usuń (disabled)", phone.Screen());
        phone.Tap("Czytaj");
        phone.WaitUntil(() => phone.CurrentPage is MessagePage);
        MessageSteps.WaitFor(() => MessageSteps.ServerStatuses(backOffice)["2002"] == "Read");
        Assert.Equal("Read", MessageSteps.LocalStatus("2002"));

        phone.Back();
        phone.WaitUntil(() => phone.CurrentPage is MessageListPage);
        phone.Select("Przypomnienie");
        phone.Tap("Usuń");
        MessageSteps.WaitFor(() => MessageSteps.ServerStatuses(backOffice)["2002"] == "Deleted");
        phone.WaitUntil(() => ((MessageListViewModel)phone.CurrentPage.BindingContext).MessageItems.Count == 2);

        // Deleting from the message page asks first, then reports Deleted and goes back to the list.
        phone.Select("Nowe zlecenie");
        phone.Tap("Czytaj");
        phone.WaitUntil(() => phone.CurrentPage is MessagePage);
        phone.Tap("Usuń");
        Assert.Equal("Na pewno usunąc tą wiadomość?", phone.OpenAlert.Message);
        phone.Answer(true);
        phone.WaitUntil(() => phone.CurrentPage is MessageListPage);
        Assert.Equal("Deleted", MessageSteps.LocalStatus("2001"));
        Assert.Equal("Deleted", MessageSteps.ServerStatuses(backOffice)["2001"]);
    }

    [Fact]
    public void Message_with_a_site_downloads_it_and_goes_to_it()
    {
        using var session = PhoneSession.SignedIn();
        var phone = session.Phone;
        phone.Tap("Wiadomości (3)");
        phone.WaitUntil(() => phone.CurrentPage is MessageListPage page && ((MessageListViewModel)page.BindingContext).MessageItems?.Count == 3);
        phone.Select("Dodatkowy obiekt");
        phone.Tap("Czytaj");

        phone.WaitUntil(() => MessageSteps.Enabled(phone, "Przejdź do obiektu"));
        Assert.Equal("Done", MessageSteps.LocalStatus("2003"));
        Assert.Equal("Done", MessageSteps.ServerStatuses(backOffice)["2003"]);
        Assert.NotNull(App.GetService<IDataCommissionObject>().GetItemAsync("1006").Result);

        phone.Tap("Przejdź do obiektu");
        phone.WaitUntil(() => phone.CurrentPage is AddPicturePage page
                              && ((AddPictureViewModel)page.BindingContext).SelectedCommisionObject?.CommissionObjectID == "1006");
    }

    [Fact]
    public void Remote_commands_upload_what_they_ask_for_and_become_Done()
    {
        using var session = new PhoneSession();
        File.WriteAllBytes(Path.Combine(session.DataDir, "1001_foto.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        var folder = Path.Combine(backOffice.DataDir, "files", "jkowalski");

        PhoneSession.LogIn(session.Phone);

        MessageSteps.WaitFor(() => new[] { "2004", "2005", "2006" }.All(id => MessageSteps.LocalStatus(id) == "Done"));
        // Kinds of file in each upload.
        var uploads = Directory.GetFiles(folder)
            .Select(zip => { using var z = ZipFile.OpenRead(zip); return string.Join(" ", z.Entries.Select(e => Path.GetExtension(e.Name)).OrderBy(x => x)); })
            .ToList();
        Assert.Contains(".db3 .log", uploads);          // SENDLOG
        Assert.Contains(".db3 .jpg .log", uploads);     // SENDALL
        Assert.Contains(".db3", uploads);               // SENDDB
        var server = MessageSteps.ServerStatuses(backOffice);
        Assert.All(new[] { "2004", "2005", "2006" }, id => Assert.Equal("Done", server[id]));

        // An unknown command is logged and stays as received.
        Assert.Equal("Sent", MessageSteps.LocalStatus("2007"));
        Assert.Contains("Nieznane polecenie SENDPHOTOS", MessageSteps.AppLog(session));
    }
}
