// SyncPage's jobs through the phone: download commissions, send finished sites with their photos,
// clear the database, the no-internet warning. Finished sites and photos are arranged through the
// app's own database services, as the add-picture page stores them.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Launcher;
using selrorex.Code;
using selrorex.Messages;
using selrorex.Models;
using selrorex.Services;
using Xamarin.Essentials;
using Xunit;

namespace selrorex.Tests;

/// <summary>
/// Runs in the BackOffice collection, so the fixture's server and the app's statics are not shared
/// with a test running at the same time.
/// </summary>
[Collection(BackOfficeCollection.Name)]
public class SyncTests
{
    /// <summary>
    /// Kept so a test can stop the fixture's server or read the photos it received.
    /// </summary>
    readonly BackOfficeFixture backOffice;

    public SyncTests(BackOfficeFixture backOffice) => this.backOffice = backOffice;

    // Opens SyncPage on the signed-in phone, with the device offline if asked.
    static Phone OpenSync(PhoneSession session, bool offline = false)
    {
        var phone = session.Phone;
        // Null removes the variable, so an online open leaves nothing over from an earlier offline
        // one. The variable must be set before the tap, since the offline alert appears when
        // SyncPage opens.
        Environment.SetEnvironmentVariable("SELROREX_DEVICE_OFFLINE", offline ? "1" : null);
        phone.Tap("Synchronizacja");
        return phone;
    }

    // What the add-picture page saves when a site is finished.
    static async Task Finish(string id, int mounted, string refusal = null)
    {
        var site = await App.GetService<IDataCommissionObject>().GetItemAsync(id);
        site.IsMountedStatus = mounted;
        // Assembly and survey count as done only for mounted == 1, because a refused site has
        // neither.
        site.MountedDone = site.QuestionDone = mounted == 1;
        // A refusal gives RefusalStatus 99, and no refusal gives 0.
        site.RefusalStatus = refusal == null ? 0 : 99;
        site.RefusalID = refusal;
        site.OccurredDate = DateTime.Now;
        // Status 4 and IsDone make the site one that the send job picks up and that a download
        // asks about before overwriting.
        site.Status = 4;
        site.IsDone = true;
        await App.GetService<IDataCommissionObject>().SaveObjectAsync(site);
    }

    // A photo as TakePhoto stores it: a file in the app folder and a record carrying its bytes.
    static async Task<PhotoCollection> AddPhoto(string site, string name, bool withFile = true)
    {
        var path = Path.Combine(FileSystem.AppDataDirectory, name);
        // A fixed small byte array. Img carries the same bytes in base64, so the record and the
        // file match. With withFile false there is neither a file nor Img, which gives a photo
        // that cannot be sent.
        var bytes = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
        if (withFile) File.WriteAllBytes(path, bytes);
        var photo = new PhotoCollection
        {
            ID = Guid.NewGuid().ToString(), CommissionObjectID = site, FullPath = path, FileName = name,
            Done = true, Status = "ToSend", Img = withFile ? Convert.ToBase64String(bytes) : null,
        };
        // The same service call is used later to save a changed record again.
        await App.GetService<IDataCommissionObject>().AddPhoto(photo);
        return photo;
    }

    /// <summary>
    /// Reads the site afresh on each call, so a status written by the send job is seen.
    /// </summary>
    static async Task<int> Status(string id) => (await App.GetService<IDataCommissionObject>().GetItemAsync(id)).Status;

    [Fact]
    public async Task Download_saves_the_users_data_and_asks_before_overwriting_finished_sites()
    {
        using var session = PhoneSession.SignedIn();
        var phone = OpenSync(session);

        phone.Tap("Pobierz zlecenia");

        Assert.Contains(new ShownItem("toast", "Synchronizacja zakończona"), phone.Shown);
        var screen = phone.Screen();
        // These counts follow from the seed for this user: 2 customers, 2 commissions, 3 sites, 4
        // store items, 5 elements and 7 survey items.
        foreach (var line in new[] { "Pobrano 2 klientów z systemu...", "Zapisano 2 zleceń do bazy...", "Zapisano 3 Obiektów do bazy...",
                     "Zapisano 4 pozycji w magazynie do bazy...", "Zapisano 5 pozycji elementów do bazy...", "Zapisano 7 pozycji ankiety do bazy...", "Synchronizacja zakończona." })
            Assert.Contains(line, screen);
        var objects = App.GetService<IDataCommissionObject>();
        var commissions = App.GetService<IDataCommission>();
        Assert.Equal(new[] { "1001", "1002", "1003" }, (await objects.GetItemsAsync()).Select(o => o.CommissionObjectID).OrderBy(id => id));
        Assert.Equal(new[] { "11", "12" }, (await App.GetService<ICustomerDatabase>().GetItemsAsync()).Select(c => c.CustomerID).OrderBy(id => id));
        Assert.NotNull(await commissions.GetItemAsync("102"));
        // Commission 103 exists on the server but is not among this user's downloads.
        Assert.Null(await commissions.GetItemAsync("103"));
        Assert.Equal(4, (await App.GetService<IStoreDatabase>().GetItemsAsync()).Count);
        Assert.Equal(new[] { "R3", "R4" }, (await commissions.GetReasons("102")).Select(r => r.ReasonID).OrderBy(id => id));
        Assert.Equal(new[] { "F1", "F2" }, (await commissions.GetRefusals("101")).Select(r => r.RefusalID).OrderBy(id => id));
        Assert.Equal(2, (await App.GetService<IElementDatabase>().GetUniqueElementName("", "102")).Count);
        var elements = await App.GetService<IElementDatabase>().GetItemsAsync();
        Assert.Equal(5, elements.Count);
        // Downloaded elements start with QtyMounted equal to QTY, so the assembly page shows them
        // as fully mounted.
        Assert.All(elements, e => Assert.Equal(e.QTY, e.QtyMounted));
        Assert.Equal(7, (await App.GetService<IQuestionDatabase>().GetItemsAsync()).Count);

        // A finished, unsent site: "Nie" keeps it and its photos, "Tak" downloads over them.
        await Finish("1001", 1);
        await AddPhoto("1001", "JKOWALSKI_101_1001_a.jpg");
        phone.Tap("Pobierz zlecenia");
        Assert.Equal("Pobierz zlecenia", phone.OpenAlert.Title);
        phone.Answer(false);
        Assert.Equal(4, await Status("1001"));
        Assert.Single(await objects.GetPhotosDone("1001"));

        phone.Tap("Pobierz zlecenia");
        phone.Answer(true);
        // Answering yes drops the finished state and the site's photos, and the second completed
        // download adds a second toast.
        Assert.Empty(await objects.GetItemsDoneAsync());
        Assert.Empty(await objects.GetPhotosDone("1001"));
        Assert.Equal(2, phone.Shown.Count(s => s == new ShownItem("toast", "Synchronizacja zakończona")));

        // The back office goes away: the download says it broke off and the local data stays.
        backOffice.Stop();
        phone.Tap("Pobierz zlecenia");
        Assert.Equal("Synchronizacja przerwana", phone.OpenAlert.Message);
        phone.Answer(true);
        Assert.Equal(2, phone.Shown.Count(s => s == new ShownItem("toast", "Synchronizacja zakończona")));
        Assert.Equal(2, (await App.GetService<ICustomerDatabase>().GetItemsAsync()).Count);
        Assert.Equal(3, (await objects.GetItemsAsync()).Count);
        Assert.Equal(2, (await App.GetService<IDataCommission>().GetRefusals("101")).Count);
        Assert.NotNull(await App.GetService<IDataCommission>().GetItemAsync("101"));
    }

    [Fact]
    public async Task Send_posts_finished_sites_photos_first_and_keeps_what_the_server_did_not_take()
    {
        // A second seeded user whose jobs include sites 1004 and 1005.
        using var session = PhoneSession.SignedIn("anowak", "haslo2");
        var phone = OpenSync(session);
        phone.Tap("Pobierz zlecenia");
        var objects = App.GetService<IDataCommissionObject>();
        var client = App.GetService<IServicesClient>();

        // Mounted without photos is held back; not mounted goes with its refusal; a site the
        // server does not know stays finished for a later run.
        await Finish("1004", 1);
        await Finish("1005", 2, "F3");
        // Saved straight into the database, so the server has no such site and refuses it.
        await objects.SaveObjectAsync(new CommissionObject { CommissionObjectID = "1099", CommissionId = "101", Status = 4, IsMountedStatus = 2, RefusalStatus = 99, RefusalID = "F1" });
        phone.Tap("Wyślij zdjęcia");
        Assert.Contains(new ShownItem("toast", "Wysyłanie zdjęć zakończone"), phone.Shown);
        var screen = phone.Screen();
        Assert.Contains("! Brak zdjęć do przekazania" + Environment.NewLine + "Przerwane wysyłanie obiektu 1004", screen);
        Assert.Contains("Obiekt wysłany 1005", screen);
        Assert.Contains("Błąd wysłania obiektu 1099", screen);
        // Only the refused site moves to 5. The photo-less mounted site and the unknown one stay
        // at 4 for a later run.
        Assert.Equal((4, 5, 4), (await Status("1004"), await Status("1005"), await Status("1099")));
        // Reads back from the server through the app's client, so the post carried the refusal and
        // the mounted status.
        var posted = await client.GetObjectByIdAsync("1005");
        Assert.Equal(("F3", 5, 2), (posted.RefusalID, posted.Status, posted.IsMountedStatus));

        // A photo whose file and bytes are gone stops the site; the good one is sent and marked.
        var good = await AddPhoto("1004", "ANOWAK_101_1004_a.jpg");
        // A record with no file and no Img cannot be sent.
        var lost = await AddPhoto("1004", "ANOWAK_101_1004_b.jpg", withFile: false);
        phone.Tap("Wyślij zdjęcia");
        Assert.Contains("Brak zdjęcia ANOWAK_101_1004_b.jpg", phone.Screen());
        Assert.Contains("Przerwane wysyłanie obiektu 1004", phone.Screen());
        Assert.Equal(4, await Status("1004"));
        var photos = await objects.GetPhotosDone("1004");
        Assert.Equal("Sent", photos.Single(p => p.ID == good.ID).Status);
        // The photo that was sent is marked Sent and the lost one Lack, while the site is not
        // sent.
        Assert.Equal("Lack", photos.Single(p => p.ID == lost.ID).Status);
        // The server stores received photos under its data folder by site id and file name.
        Assert.True(File.Exists(Path.Combine(backOffice.DataDir, "photos", "1004", good.FileName)));

        // Finishing again drops the lost photo; now elements, answers and the site follow.
        lost.Done = false;
        await objects.AddPhoto(lost);
        var element = (await App.GetService<IElementDatabase>().GetItemsAsync("1004")).Single();
        element.QtyMounted = 2;
        await App.GetService<IElementDatabase>().SaveAsync(element);
        var answer = (await App.GetService<IQuestionDatabase>().GetItemsAsync("1004", "101")).First();
        answer.Answer = "Tak";
        await App.GetService<IQuestionDatabase>().SaveResultAsync(answer);
        phone.Tap("Wyślij zdjęcia");
        screen = phone.Screen();
        // IndexOf gives -1 for a missing line. The asserts below require every line to be present
        // and the indices to rise, so photos, elements, answers and the site are reported in that
        // order.
        var order = new[] { "Przekazano zdjęć 1 z 1", "elementów do przekazania 1", "ankiet do przekazania", "Obiekt wysłany 1004" }.Select(l => screen.IndexOf(l)).ToList();
        Assert.DoesNotContain(-1, order);
        Assert.Equal(order.OrderBy(i => i), order);
        Assert.Equal(5, await Status("1004"));
        // After the site is sent, only the record with Done false remains, and the sent photo's
        // file is deleted.
        Assert.Equal(new[] { lost.ID }, (await objects.GetAllPhotos()).Select(p => p.ID));
        Assert.False(File.Exists(good.FullPath));
        // The changed mounted count reached the server.
        Assert.Equal(2, (await client.GetElementByIdAsync("1004")).Single().QtyMounted);
    }

    [Fact]
    public async Task Clear_database_asks_then_empties_tables_and_photos_and_tells_the_pages_and_SyncPage_warns_offline()
    {
        using var session = PhoneSession.SignedIn();
        Phone phone;
        try
        {
            // The offline open shows its alert at once, and a download is then refused without
            // touching the database.
            phone = OpenSync(session, offline: true);
            Assert.Equal(("Internet", "UWAGA!" + Environment.NewLine + "Wykryto brak dostępu do Internetu."), (phone.OpenAlert.Title, phone.OpenAlert.Message));
            phone.Answer(true);
            phone.Tap("Pobierz zlecenia");
            Assert.Equal("Brak połączenia z internetem", phone.OpenAlert.Message);
            phone.Answer(true);
            Assert.Empty(await App.GetService<IDataCommissionObject>().GetItemsAsync());
        }
        finally
        {
            // PhoneSession's Dispose does not clear this variable, so the finally clears it even
            // when an assert fails.
            Environment.SetEnvironmentVariable("SELROREX_DEVICE_OFFLINE", null);
        }

        // Downloads online first, so there is data and a photo to clear.
        phone.Tap("Pobierz zlecenia");
        var photo = await AddPhoto("1001", "JKOWALSKI_101_1001_a.jpg");
        string cleared = null;
        // WeakReferenceMessenger keeps its recipients only weakly, so a local object is registered
        // and kept alive by this method until Unregister.
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<ClearedDatabaseMessage>(recipient, (_, m) => cleared = m.Value);
        try
        {
            phone.Tap("Wyczyść bazę danych");
            Assert.Equal("Czy na pewno usunąć wszystkie dane z bazy danych?", phone.OpenAlert.Message);
            // Answering no must leave the sites, the photo file and the message untouched.
            phone.Answer(false);
            Assert.Equal(3, (await App.GetService<IDataCommissionObject>().GetItemsAsync()).Count);
            Assert.True(File.Exists(photo.FullPath));
            Assert.Null(cleared);

            phone.Tap("Wyczyść bazę danych");
            phone.Answer(true);
        }
        finally
        {
            // Unregistered in a finally, so the handler does not outlive the test even when a step
            // throws.
            WeakReferenceMessenger.Default.Unregister<ClearedDatabaseMessage>(recipient);
        }
        // The message's value is "ClearDatabase".
        Assert.Equal("ClearDatabase", cleared);
        Assert.Empty(await App.GetService<IDataCommissionObject>().GetItemsAsync());
        Assert.Empty(await App.GetService<IDataCommissionObject>().GetAllPhotos());
        Assert.Empty(await App.GetService<ICustomerDatabase>().GetItemsAsync());
        Assert.Empty(await App.GetService<IStoreDatabase>().GetItemsAsync());
        Assert.Empty(await App.GetService<IElementDatabase>().GetItemsAsync());
        Assert.Empty(await App.GetService<IQuestionDatabase>().GetItemsAsync());
        Assert.Null(await App.GetService<IDataCommission>().GetItemAsync("101"));
        // Clearing also deletes the .jpg files in the app's data folder, not only the photo
        // records.
        Assert.Empty(Directory.GetFiles(FileSystem.AppDataDirectory, "*.jpg"));
    }
}
