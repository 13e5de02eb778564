// Work on a site, as the installer taps it: choose the site on the add-picture page, mark it
// mounted or refused, take and pick photos, do the assembly (and add an element), answer the survey
// and finish the site. Each test signs in as jkowalski on a fresh phone and downloads the jobs
// ("Pobierz zlecenia") from the back-office seed: sites 1001, 1002 (Polmarket, Warszawa) and 1003
// (Gastro-Serwis, Kraków).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Launcher;
using selrorex.Models;
using selrorex.Services;
using selrorex.ViewModels;
using selrorex.Views;
using SkiaSharp;
using Xunit;

namespace selrorex.Tests;

/// <summary>
/// Runs in the BackOffice collection, so these phone tests never overlap with other tests that
/// change the app's static state.
/// </summary>
[Collection(BackOfficeCollection.Name)]
public class SiteTests
{
    // The app's own services, run off the main loop (their awaits must not wait for it).
    static T Run<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();
    /// <summary>
    /// Reads the site's stored record through the app's IDataCommissionObject service on each call,
    /// so asserts see what the pages saved to the database.
    /// </summary>
    static CommissionObject Site(string id) => Run(() => App.GetService<IDataCommissionObject>().GetItemAsync(id));

    /// <summary>
    /// Opens the add-picture page and picks the customer and city. The site and mounted pickers are
    /// touched only when a value is given, so a caller can keep the page's own selection, as when a
    /// city has a single site.
    /// </summary>
    static void ChooseSite(Phone phone, string customer, string city, string site = null, string mounted = null)
    {
        phone.Tap("Dodaj zdjęcie");
        phone.Pick("Klient", customer);
        phone.Pick("Miasto", city);
        if (site != null) phone.Pick("Obiekt", site);
        if (mounted != null) phone.Pick("Zamontowano", mounted);
    }

    // The number of the first screen line holding the text, after the line holding "after" (a list item).
    static string Line(Phone phone, string text, string after = null)
    {
        // Split into lines so that a list item's buttons can be told apart by searching below the
        // item's own line.
        var lines = phone.Screen().Split(Environment.NewLine);
        // If "after" is missing, FindIndex gives -1 and Math.Max clamps the start to 0, so the
        // search runs from the top. The start is inclusive, so the "after" line itself is checked
        // too. Example: lines "x", "- Ekspozytor", "[button] -" with after "Ekspozytor" give start
        // 1 and the result "#2".
        int start = after == null ? 0 : Array.FindIndex(lines, l => l.Contains(after));
        // When the text is not found the result is "#-1", which the phone's tap or pick then has
        // to reject.
        return "#" + Array.FindIndex(lines, Math.Max(start, 0), l => l.Contains(text));
    }

    /// <summary>
    /// Taps the first screen line holding "[image button]", which is the button on the add-picture
    /// page that leads to the assembly page.
    /// </summary>
    static void Assembly(Phone phone) => phone.Tap(Line(phone, "[image button]"));

    [Fact]
    public void Choosing_a_site_fills_the_pickers_and_a_new_visit_starts_over_showing_the_sites_state()
    {
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;

        phone.Tap("Dodaj zdjęcie");
        var screen = phone.Screen();
        // Before a customer is chosen, the commission picker is empty and disabled, and the photo
        // button is disabled.
        Assert.Contains("[picker] Klient: - (Polmarket Sp. z o.o. | Gastro-Serwis S.A.)", screen);
        Assert.Contains("[picker] Zlecenie: - () (disabled)", screen);
        Assert.Contains("[button] Zrób zdjęcie (disabled)", screen);

        phone.Pick("Klient", "Gastro-Serwis S.A.");
        Assert.Contains("[picker] Zlecenie: Oznakowanie lokali (Oznakowanie lokali)", phone.Screen());
        // Picking a customer also fills the commission and stores its id under the
        // LAST_CommissionID setting.
        Assert.Equal("102", Run(() => App.GetService<ISettingDatabase>().GetValue("LAST_CommissionID", null)));
        phone.Pick("Miasto", "Kraków");
        screen = phone.Screen();
        // The city has one site and one address, so the page selects them without a pick.
        Assert.Contains("[picker] Obiekt: Bistro Rynek (Bistro Rynek)", screen);
        Assert.Contains("[picker] Adres: Rynek Główny 5 (GS03) (Rynek Główny 5 (GS03))", screen);
        Assert.Contains("[picker] Zamontowano: - (Tak | Nie)", screen);
        // The image button stays disabled until the "Zamontowano" picker has an answer.
        Assert.Contains("[image button] (image) (disabled)", screen);

        phone.Pick("Zamontowano", "Tak");
        screen = phone.Screen();
        Assert.DoesNotContain("Powód odmowy", screen);
        // The trailing NewLine makes the match end the line, proving there is no "(disabled)"
        // suffix.
        Assert.Contains("[image button] (image)" + Environment.NewLine, screen);
        Assert.Contains("[button] Przejdź do Ankiety" + Environment.NewLine, screen);
        phone.Pick("Zamontowano", "Nie");
        phone.Pick("Powód odmowy", "Odmowa właściciela");
        phone.Tap("Zrób zdjęcie");
        // Once the site is marked not mounted, the survey button is disabled.
        Assert.Contains("[button] Przejdź do Ankiety (disabled)", phone.Screen());

        // Leaving the page and coming back starts the pickers over, with no choice carried from
        // the last visit.
        phone.Back();
        phone.Tap("Dodaj zdjęcie");
        screen = phone.Screen();
        Assert.Contains("[picker] Klient: - (", screen);
        Assert.Contains("[picker] Adres: - () (disabled)", screen);
        Assert.Contains("[picker] Zamontowano: - (", screen);

        // Choosing the same site again shows what was stored for it: the "Nie" answer, its refusal
        // and the one photo taken.
        phone.Pick("Klient", "Gastro-Serwis S.A.");
        phone.Pick("Miasto", "Kraków");
        screen = phone.Screen();
        Assert.Contains("[picker] Zamontowano: Nie (", screen);
        Assert.Contains("[picker] Powód odmowy: Odmowa właściciela (", screen);
        Assert.Contains("Dodaj zdjęcie (1)", screen);
        PhoneSession.NoErrors(phone);
    }

    [Fact]
    public void With_no_customers_the_page_offers_synchronisation()
    {
        using var session = PhoneSession.SignedIn();
        var phone = session.Phone;

        phone.Tap("Dodaj zdjęcie");
        // With no jobs downloaded there is no customer to offer, so the page asks. Answering yes
        // moves to SyncPage.
        Assert.Equal("Brak klientów w bazie" + Environment.NewLine + "Chcesz przejść do synchronizacji?", phone.OpenAlert.Message);
        phone.Answer(true);
        Assert.IsType<SyncPage>(phone.CurrentPage);
    }

    [Fact]
    public void Not_mounted_with_a_refusal_and_its_remark_finishes_after_a_photo()
    {
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;

        ChooseSite(phone, "Polmarket Sp. z o.o.", "Warszawa", "Polmarket 22", "Nie");
        // The refusal list comes from the site's commission.
        Assert.Contains("[picker] Powód odmowy: - (Sklep zamknięty | Inny powód)", phone.Screen());
        // "Zakończ obiekt" stays disabled until a refusal reason is picked.
        Assert.Contains("[button] Zakończ obiekt (disabled)", phone.Screen());
        phone.Pick("Powód odmowy", "Inny powód");
        // This reason needs a written remark, so finishing is refused with an alert until "Uwagi
        // do odmowy" is filled.
        phone.Tap("Zakończ obiekt");
        Assert.Equal("Podaj powód odmowy w polu tekstowym", phone.OpenAlert.Message);
        phone.Answer(true);
        phone.Type("Uwagi do odmowy", "Kierownik nieobecny");

        // After the remark, finishing still needs a photo, and only after both does it ask for
        // confirmation.
        phone.Tap("Zakończ obiekt");
        Assert.Equal("Dodaj zdjęcie", phone.OpenAlert.Message);
        phone.Answer(true);
        phone.Tap("Zrób zdjęcie");
        phone.Tap("Zakończ obiekt");
        Assert.Equal("Zakończyć obiekt?", phone.OpenAlert.Message);
        phone.Answer(true);

        Assert.IsType<MainPage>(phone.CurrentPage);
        var site = Site("1002");
        // One tuple compares five stored fields at once. The chosen "Inny powód" is stored as
        // RefusalID F2, and the typed remark is kept.
        Assert.Equal((4, true, 2, "F2", "Kierownik nieobecny"), (site.Status, site.IsDone, site.IsMountedStatus, site.RefusalID, site.RefusalRemarks));
        Assert.False(Directory.Exists(Path.Combine(session.DataDir, "Gallery")), "PHOTO_GALLERY_SAVE is False in the seed");
        PhoneSession.NoErrors(phone);
    }

    [Fact]
    public void A_photo_is_stored_resized_and_upright_and_gallery_photos_are_added()
    {
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;
        // Turns gallery saving on through the settings service before the photo is taken. The
        // lambda returns 0 only because Run needs a result.
        Run(async () => { await App.GetService<ISettingDatabase>().SetValue("PHOTO_GALLERY_SAVE", true); return 0; });

        ChooseSite(phone, "Gastro-Serwis S.A.", "Kraków", mounted: "Tak");
        phone.Tap("Zrób zdjęcie");
        Assert.Contains("Dodaj zdjęcie (1)", phone.Screen());
        var photo = Run(() => App.GetService<IDataCommissionObject>().GetPhotosDone("1003")).Single();
        // The stored name starts with the user id in upper case, the commission and the site, then
        // a suffix.
        Assert.StartsWith("JKOWALSKI_102_1003_", photo.FileName);
        // Img must hold the base64 of exactly the bytes written to disk.
        Assert.Equal(File.ReadAllBytes(photo.FullPath), Convert.FromBase64String(photo.Img));
        // The camera's 1600 × 1200 (EXIF: turn 90°) is fitted into 1024 × 768 and then turned: sky on top.
        using (var image = SKBitmap.Decode(photo.FullPath))
        {
            // Worked numbers: 1600 × 1200 scaled by 0.64 gives 1024 × 768. Turning it 90° swaps
            // the sides to 768 wide and 1024 high, and the blue pixel near the top and the green
            // one near the bottom prove the direction.
            Assert.Equal((768, 1024), (image.Width, image.Height));
            Assert.True(image.GetPixel(384, 20).Blue > 200 && image.GetPixel(384, 1000).Green > 100 && image.GetPixel(384, 1000).Blue < 100);
        }
        var inGallery = Directory.GetFiles(Path.Combine(session.DataDir, "Gallery"));
        // The gallery copy's name has no suffix after the site id.
        Assert.Equal("JKOWALSKI_102_1003.jpg", Path.GetFileName(Assert.Single(inGallery)));

        // A second file put in the gallery folder makes two gallery photos to pick. Adding them
        // moves the count from 1 to 3.
        File.Copy(inGallery[0], Path.Combine(session.DataDir, "Gallery", "older.jpg"));
        phone.Tap("Zdjęcie z galerii");
        Assert.Contains("Dodaj zdjęcie (3)", phone.Screen());
        var photos = Run(() => App.GetService<IDataCommissionObject>().GetPhotosDone("1003"));
        // Exactly two records have no FullPathOri and a file that exists.
        Assert.Equal(2, photos.Count(p => p.FullPathOri == null && File.Exists(p.FullPath)));

        // A camera that writes no EXIF orientation: the photo is stored as it is.
        Environment.SetEnvironmentVariable("SELROREX_CAMERA_NO_EXIF", "1");
        // The variable is set only around this tap, and the finally clears it even if the tap
        // throws, so later tests get the normal camera.
        try { phone.Tap("Zrób zdjęcie"); }
        finally { Environment.SetEnvironmentVariable("SELROREX_CAMERA_NO_EXIF", null); }
        Assert.Contains("Dodaj zdjęcie (4)", phone.Screen());
        PhoneSession.NoErrors(phone);
    }

    [Fact]
    public void A_site_opened_by_its_id_lets_another_address_select_its_site_and_offers_its_commissions_refusals()
    {
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;
        // Searches on the find page, selects the site in the results and waits until
        // AddPicturePage is shown. The waits cover the search and the page change finishing off
        // the test thread.
        void Open(string search, string site)
        {
            phone.Type("Szukaj", search);
            phone.Tap("Szukaj");
            phone.WaitUntil(() => phone.Screen().Contains(site));
            phone.Select(site);
            phone.Tap("Wybierz");
            phone.WaitUntil(() => phone.CurrentPage is AddPicturePage);
        }

        // A second shop of the same name in the city.
        Run(() => App.GetService<IDataCommissionObject>().SaveObjectAsync(new CommissionObject
            { CommissionObjectID = "1098", CommissionId = "101", City = "Warszawa", Object = "Polmarket 15", StreetWithNo = "ul. Prosta 1", Code = "PM15B", Status = 2 }));
        phone.Tap("Znajdź obiekt");
        Open("Warszawa", "Polmarket 15");
        phone.Pick("Adres", "ul. Prosta 1 (PM15B)");
        // Picking the other address switches the view model's selected site to the added record.
        Assert.Equal("1098", ((AddPictureViewModel)phone.CurrentPage.BindingContext).SelectedCommisionObject.CommissionObjectID);
        phone.Pick("Zamontowano", "Nie");
        // Sites of one commission offer its refusals, while the other commission's site offers a
        // different list.
        Assert.Contains("[picker] Powód odmowy: - (Sklep zamknięty | Inny powód)", phone.Screen());
        // Back returns to the search page, so the second Open can search again.
        phone.Back(); // to the search

        Open("Kraków", "Bistro Rynek");
        phone.Pick("Zamontowano", "Nie");
        Assert.Contains("[picker] Powód odmowy: - (Odmowa właściciela | Inny powód)", phone.Screen());
        PhoneSession.NoErrors(phone);
    }

    [Fact]
    public void Assembly_counts_asks_reasons_for_shortfalls_deletes_on_request_and_confirms()
    {
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;
        ChooseSite(phone, "Polmarket Sp. z o.o.", "Warszawa", "Polmarket 15", "Tak");

        Assembly(phone);
        var screen = phone.Screen();
        Assert.Contains("- Ekspozytor podłogowy | 2 | 2", screen);
        Assert.Contains("- Listwa cenowa | 10 | 10", screen);
        Assert.DoesNotContain("Powód", screen);
        // Worked numbers: the planned count is 2. Three minus taps go 2, 1, 0 and stop at 0, and
        // one plus gives 1. A shortfall shows the reason picker.
        for (int i = 0; i < 3; i++)
            phone.Tap(Line(phone, "[button] -", "Ekspozytor podłogowy"));
        phone.Tap(Line(phone, "[button] +", "Ekspozytor podłogowy"));
        screen = phone.Screen();
        Assert.Contains("- Ekspozytor podłogowy | 2 | 1", screen);
        Assert.Contains("[picker] Powód: - (Brak miejsca | Brak zgody kierownika)", screen);

        phone.Tap("Zatwierdź");
        // Confirming with a shortfall and no reason alerts with the element's name, ending in a
        // literal "\r\n".
        Assert.Equal("Brak powodu Ekspozytor podłogowy\r\n", phone.OpenAlert.Message);
        phone.Answer(true);
        phone.Pick(Line(phone, "[picker] Powód"), "Brak miejsca");
        phone.Tap(Line(phone, "[button] Usuń", "Listwa cenowa"));
        // Answering no to the delete question keeps the element.
        phone.Answer(false);
        phone.Tap(Line(phone, "[button] Usuń", "Listwa cenowa"));
        Assert.Equal("Chcesz usunąć element" + Environment.NewLine + "Listwa cenowa?", phone.OpenAlert.Message);
        phone.Answer(true);
        Assert.DoesNotContain("Listwa cenowa", phone.Screen());

        phone.Tap("Zatwierdź");
        Assert.IsType<AddPicturePage>(phone.CurrentPage);
        // After a confirmed assembly, the image button line is no longer on the screen.
        Assert.DoesNotContain("[image button] (image)", phone.Screen());
        Assert.True(Site("1001").MountedDone);
        // The deleted element is gone from the database as well. The remaining one keeps its
        // mounted count of 1 and the reason picked, stored as R1.
        var element = Assert.Single(Run(() => App.GetService<IElementDatabase>().GetItemsAsync("1001")));
        Assert.Equal((501, 1, "R1", true), (element.ElementID, element.QtyMounted, element.ReasonID, element.IsMounted));
        PhoneSession.NoErrors(phone);
    }

    [Fact]
    public void Add_element_offers_the_missing_products_and_needs_a_quantity()
    {
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;
        ChooseSite(phone, "Polmarket Sp. z o.o.", "Warszawa", "Polmarket 22", "Tak");
        Assembly(phone);

        phone.Tap("Dodaj element");
        // The add-element picker offers only products the site does not already have.
        Assert.Contains("[picker] Wybierz element: - (Listwa cenowa)", phone.Screen());
        phone.Tap("Zatwierdź");
        // StartsWith is used because the message goes on after its first sentence.
        Assert.StartsWith("Nie wybrano elementu.", phone.OpenAlert.Message);
        // Answering no leaves the dialog open, so the element can still be picked.
        phone.Answer(false);
        phone.Pick("Wybierz element", "Listwa cenowa");
        phone.Tap("Zatwierdź");
        Assert.Equal("Nie dodano ilości elementu.", phone.OpenAlert.Message);
        phone.Answer(true);
        phone.Type("Podaj ilość elementów do montażu", "3");
        phone.Tap("Zatwierdź");
        Assert.Equal("Chcesz dodać element" + Environment.NewLine + "Listwa cenowa?", phone.OpenAlert.Message);
        phone.Answer(true);

        Assert.IsType<AssemblyPage>(phone.CurrentPage);
        var screen = phone.Screen();
        // The added element is planned at 3 with 0 mounted, which is a shortfall, so it shows the
        // reason picker too.
        Assert.Contains("- Listwa cenowa | 3 | 0", screen);
        Assert.Contains("[picker] Powód: - (Brak miejsca | Brak zgody kierownika)", screen);
        var added = Run(() => App.GetService<IElementDatabase>().GetItemsAsync("1002")).Single(e => e.ElementID == 502);
        // The new record belongs to the site's commission and is flagged NewElement.
        Assert.Equal(("101", 3, true), (added.CommissionId, added.QTY, added.NewElement));
        PhoneSession.NoErrors(phone);
    }

    [Fact]
    public void Survey_stores_yes_no_list_and_free_text_answers_and_checks_the_mandatory_ones()
    {
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;
        // 4 of the 10 price strips are up, so the survey asks about the partial mounting (free text).
        Run(async () =>
        {
            var elements = App.GetService<IElementDatabase>();
            // The strip record is changed before the site is chosen, so the survey is built from 4
            // mounted out of 10.
            var strip = (await elements.GetItemsAsync("1001")).Single(e => e.ElementID == 502);
            strip.QtyMounted = 4;
            return await elements.SaveAsync(strip);
        });
        ChooseSite(phone, "Polmarket Sp. z o.o.", "Warszawa", "Polmarket 15", "Tak");

        phone.Tap("Przejdź do Ankiety");
        var screen = phone.Screen();
        Assert.Contains("Pytanie 1 z 4", screen);
        Assert.Contains("[button] Tak", screen);
        Assert.Contains("[link] !", screen); // the mandatory marker, until the question is answered
        // Moving on without answering keeps the marker on the first question.
        phone.Tap("Następne");
        Assert.Contains("[link] !", phone.Screen());
        phone.Tap("Dobry");
        Assert.DoesNotContain("[link] !", phone.Screen());
        // The list question is answered twice, and only the second choice must be stored.
        phone.Tap("Uszkodzone"); // a changed list answer is the one stored
        phone.Tap("Następne");
        phone.Type("Wpisz odpowiedź", "Trzy listwy");
        phone.Tap("Następne");
        Assert.Contains("Pytanie 4 z 4", phone.Screen());
        Assert.Contains("[link] !", phone.Screen());
        phone.Tap("Nie");
        // Yes/no answers are stored in upper case.
        Assert.Contains("Zapisana odpowiedź: NIE", phone.Screen());
        Assert.DoesNotContain("[link] !", phone.Screen());
        phone.Tap("Poprzednie");
        // Going back shows the free-text answer still in the editor.
        Assert.Contains("[editor] Wpisz odpowiedź: \"Trzy listwy\"", phone.Screen());

        phone.Tap("Zakończ ankietę");
        // Only question 1 is unanswered, so the count is 1, and closing the alert returns to that
        // question.
        Assert.Equal("Brak wymaganych odpowiedzi na 1 pytań", phone.OpenAlert.Message);
        phone.Answer(true);
        Assert.Contains("Pytanie 1 z 4", phone.Screen());
        phone.Tap("Tak");
        phone.Tap("Zakończ ankietę");

        Assert.IsType<AddPicturePage>(phone.CurrentPage);
        Assert.True(Site("1001").QuestionDone);
        var answers = Run(() => App.GetService<IQuestionDatabase>().GetResultsAsync("1001"));
        // Sorting by CommissionQuestionID gives the question order. Yes/no answers are stored as
        // TAK or NIE, while list and text answers are stored as given.
        Assert.Equal(new[] { "TAK", "Uszkodzone", "Trzy listwy", "NIE" }, answers.OrderBy(a => a.CommissionQuestionID).Select(a => a.Answer));
        Assert.All(answers, a => Assert.True(a.IsAnswered));
        PhoneSession.NoErrors(phone);
    }

    [Fact]
    public void Finish_waits_for_assembly_survey_and_photos_then_asks_and_closes_the_site()
    {
        using var session = PhoneSession.SignedIn(downloadJobs: true);
        var phone = session.Phone;
        ChooseSite(phone, "Polmarket Sp. z o.o.", "Warszawa", "Polmarket 22", "Tak");
        // Finishing stays disabled before the assembly and after it, until the survey is done too.
        Assert.Contains("[button] Zakończ obiekt (disabled)", phone.Screen());
        Assembly(phone);
        phone.Tap("Zatwierdź");
        Assert.Contains("[button] Zakończ obiekt (disabled)", phone.Screen());
        phone.Tap("Przejdź do Ankiety");
        // This site's survey has two yes/no questions.
        phone.Tap("Tak");
        phone.Tap("Następne");
        phone.Tap("Tak");
        phone.Tap("Zakończ ankietę");

        phone.Tap("Zakończ obiekt");
        Assert.Equal("Dodaj zdjęcie", phone.OpenAlert.Message);
        phone.Answer(true);
        phone.Tap("Zrób zdjęcie");
        phone.Tap("Zakończ obiekt");
        Assert.Equal("Zakończyć obiekt?", phone.OpenAlert.Message);
        // Declining the confirmation leaves the site not done.
        phone.Answer(false);
        Assert.False(Site("1002").IsDone);
        phone.Tap("Zakończ obiekt");
        phone.Answer(true);

        Assert.IsType<MainPage>(phone.CurrentPage);
        var site = Site("1002");
        Assert.Equal((4, true, true, true), (site.Status, site.IsDone, site.MountedDone, site.QuestionDone));
        // OccurredDate is set when the site is finished, so it must be within a few minutes of
        // now.
        Assert.True(DateTime.Now - site.OccurredDate < TimeSpan.FromMinutes(5));
        // Choosing the same city again selects the city's other site in the Obiekt picker.
        ChooseSite(phone, "Polmarket Sp. z o.o.", "Warszawa");
        Assert.Contains("[picker] Obiekt: Polmarket 15 (Polmarket 15)", phone.Screen());
        PhoneSession.NoErrors(phone);
    }
}
