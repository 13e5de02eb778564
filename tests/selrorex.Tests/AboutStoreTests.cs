// About program, logs, problem report, store, statistics and customer list, driven through the
// launcher's Phone as an installer taps them. The back-office stand-in lists the files it received
// in files.json in its data folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Launcher;
using selrorex.Models;
using selrorex.Services;
using selrorex.Views;
using Xamarin.Essentials;
using Xunit;

namespace selrorex.Tests;

/// <summary>
/// Joining the BackOffice collection gives the test the shared BackOfficeFixture, and xUnit runs it
/// one at a time with the other back-office tests. Those tests also restart the server and read
/// Settings.
/// </summary>
[Collection(BackOfficeCollection.Name)]
public class AboutStoreTests
{
    /// <summary>
    /// The fixture's DataDir holds files.json, the list of uploads that Uploads reads.
    /// </summary>
    readonly BackOfficeFixture backOffice;

    public AboutStoreTests(BackOfficeFixture backOffice) => this.backOffice = backOffice;

    /// <summary>
    /// Returns the register entries whose UserID equals user, in the order the register lists them.
    /// If no file has been received yet there is no files.json, and the result is an empty array
    /// instead of an exception.
    /// </summary>
    JsonNode[] Uploads(string user)
    {
        var register = Path.Combine(backOffice.DataDir, "files.json");
        return File.Exists(register) ? JsonNode.Parse(File.ReadAllText(register))!.AsArray().Where(f => (string)f!["UserID"] == user).ToArray()! : Array.Empty<JsonNode>();
    }

    /// <summary>
    /// Lists the full entry names of the zip at the upload's recorded Path. ToArray reads the names
    /// while the archive is still open, and the using disposes it when the method returns.
    /// </summary>
    static string[] Entries(JsonNode upload)
    {
        using var zip = ZipFile.OpenRead((string)upload["Path"]!);
        return zip.Entries.Select(e => e.FullName).ToArray();
    }

    [Fact]
    public void About_shows_the_version_opens_the_links_the_logs_and_the_problem_page()
    {
        using var session = PhoneSession.SignedIn("anowak", "haslo2");
        var phone = session.Phone;
        phone.Tap("O programie");
        // The version line is built from VersionTracking's current version and build, so it
        // matches whatever build the test runs under.
        Assert.Contains($"Wersja: {VersionTracking.CurrentVersion} ({VersionTracking.CurrentBuild})", phone.Screen());
        phone.Tap("www.selrorex.example");
        phone.Tap("Aktualizacja");
        // Opened links are recorded in phone.Shown as "device" items. The update link carries the
        // current build as its b parameter.
        Assert.Contains(new ShownItem("device", "Otwieram: http://www.selrorex.example"), phone.Shown);
        Assert.Contains(new ShownItem("device", $"Otwieram: https://support.vendor.example/selrorex?b={VersionTracking.CurrentBuild}"), phone.Shown);

        phone.Tap("Logi");
        Assert.IsType<LogsPage>(phone.CurrentPage);
        // The session folder may hold more than one selrorex-*.log, so the one with the latest
        // write time is the file the page is expected to list.
        var log = new DirectoryInfo(session.DataDir).GetFiles("selrorex-*.log").OrderByDescending(f => f.LastWriteTime).First();
        var screen = phone.Screen();
        Assert.Contains("- " + log.Name, screen);
        Assert.Contains("[INF] Log startup", screen);
        phone.Tap("Wróć");
        phone.Tap("Zgłoś problem");
        Assert.IsType<ProblemPage>(phone.CurrentPage);
    }

    [Fact]
    public void Problem_page_sends_the_database_and_the_problem_report()
    {
        using var session = PhoneSession.SignedIn("anowak", "haslo2");
        var phone = session.Phone;
        phone.Tap("O programie");
        phone.Tap("Zgłoś problem");

        phone.Tap("Wyślij bazę");
        Assert.Contains(new ShownItem("toast", "Wysyłanie bazy danych zakończone"), phone.Shown);
        // Last() takes the newest of anowak's uploads in register order. The zip must hold exactly
        // one entry, the user's data database.
        var database = Uploads("anowak").Last();
        Assert.Equal("Database", (string)database["FileType"]);
        Assert.Equal(new[] { "Selrorex_anowak.db3" }, Entries(database));

        phone.Type("Opisz problem", "Aparat nie robi zdjęć");
        phone.Tap("Zgłoś problem");
        Assert.Contains(new ShownItem("toast", "Wysyłanie problemu zakończone"), phone.Shown);
        var report = Uploads("anowak").Last();
        // The report's FileType is "Logs", and its Problem field carries the typed description.
        Assert.Equal(("Logs", "Aparat nie robi zdjęć"), ((string)report["FileType"], (string)report["Problem"]));
        Assert.Contains("Selrorex_anowak.db3", Entries(report));
        Assert.Contains(Entries(report), e => e.EndsWith(".log"));
        // After a successful report, the description editor is empty again.
        Assert.Contains("[editor] Opisz problem: \"\"", phone.Screen());

        // Counting before the empty-description attempt lets the test prove that answering false
        // to the alert uploads nothing.
        int sent = Uploads("anowak").Length;
        phone.Tap("Zgłoś problem");
        Assert.StartsWith("Brak opisu problemu.", phone.OpenAlert.Message);
        phone.Answer(false);
        Assert.Equal(sent, Uploads("anowak").Length);

        // The back office no longer knows the session (as after its restart): the upload is refused.
        phone.Invoke(() => Settings.CurrentUser.Token = "wygasly");
        phone.Tap("Wyślij bazę");
        // The failure toast puts the status code after a CRLF. The register count stays at sent,
        // so nothing was stored.
        Assert.Contains(new ShownItem("toast", "Wystąpił problem podczas wysyłania bazy danych\r\nStatusCode Unauthorized"), phone.Shown);
        Assert.Equal(sent, Uploads("anowak").Length);
    }

    [Fact]
    public async Task Store_statistics_and_customers_show_the_downloaded_data()
    {
        // downloadJobs: true makes the signed-in session download jobs, which fills the store,
        // sites and customers that this test reads.
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;
        Assert.Contains(new ShownItem("toast", "Synchronizacja zakończona"), phone.Shown); // Shown keeps the download's toast

        phone.Tap("Magazyn");
        var store = phone.Screen();
        // Store rows read "- number | name | quantity".
        Assert.Contains("- 1 | Ekspozytor podłogowy | 5", store);
        Assert.Contains("- 4 | Naklejka na drzwi | 12", store);
        phone.Back();

        // Sites as the add-picture page leaves them: mounted or refused, finished (4) or sent (5); one photo waits.
        var sites = App.GetService<IDataCommissionObject>();
        // Each tuple is (site id, IsMountedStatus, Status), applied to the site and saved back.
        foreach (var (id, mounted, status) in new[] { ("1001", 1, 5), ("1002", 1, 5), ("1003", 2, 4) })
        {
            var site = await sites.GetItemAsync(id);
            (site.IsMountedStatus, site.Status) = (mounted, status);
            await sites.SaveObjectAsync(site);
        }
        await sites.AddPhoto(new PhotoCollection { ID = "1003_1", CommissionObjectID = "1003", FileName = "1003_1.jpg" });
        phone.Tap("Statystyki");
        var stats = phone.Screen();
        // Worked from the three sites above: mounted 1 twice gives Zamontowanych 2, and mounted 2
        // once gives Odmowa 1. Status 4 once gives Zakończonych 1, and status 5 twice gives
        // Przekazanych 2. The single waiting photo gives Zdjęć 1.
        foreach (var line in new[] { "Wszyskich Klientów | 2", "Wszyskich Obiektów | 3", "Zamontowanych Obiektów | 2", "Odmowa realizacja dla Obiektów | 1",
                                     "Zakończonych Obiektów | 1", "Przekazanych Obiektów | 2", "Zdjęć do przekazania | 1" })
            Assert.Contains("- " + line, stats);
        phone.Back();

        phone.Tap("Klienci");
        phone.WaitUntil(() => phone.Screen().Contains("- 11 Polmarket Sp. z o.o.")); // the list loads after the page is built
        // A tapped customer is chosen on the add-picture page, after an earlier visit as well.
        foreach (var (customer, commission) in new[] { ("12 Gastro-Serwis S.A.", "Oznakowanie lokali"), ("11 Polmarket Sp. z o.o.", "Ekspozytory wiosna 2024") })
        {
            phone.Select(customer);
            Assert.IsType<AddPicturePage>(phone.CurrentPage);
            var screen = phone.Screen();
            // customer[3..] drops the three-character number prefix, so "12 Gastro-Serwis S.A."
            // becomes "Gastro-Serwis S.A.". The picker line shows the name alone.
            Assert.Contains($"[picker] Klient: {customer[3..]} (", screen);
            // The commission picker shows its name followed by the same name in brackets.
            Assert.Contains($"[picker] Zlecenie: {commission} ({commission})", screen);
            phone.Back();
        }
        // The menu still starts the page with no customer.
        phone.Back();
        phone.Tap("Dodaj zdjęcie");
        // "-" in the customer picker means no customer is chosen.
        Assert.Contains("[picker] Klient: - (", phone.Screen());
    }
}
