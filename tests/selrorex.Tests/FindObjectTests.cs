// Find object: remote search on the back office, choosing a site downloads it with what it
// needs and opens the add-picture page on it; local search, nothing found, clearing, nothing chosen.
// Seed: site 1006 "Apteka Zdrowie 7" (Łódź), commission 103, customer 13, element 9008, questions 308
// and 309; site 1007 "Apteka Zdrowie 9" (Wrocław); neither is assigned to anyone.
using System.Linq;
using Launcher;
using Microsoft.Extensions.DependencyInjection;
using selrorex.Services;
using selrorex.ViewModels;
using selrorex.Views;
using Xunit;

namespace selrorex.Tests;

[Collection(BackOfficeCollection.Name)]
public class FindObjectTests
{
    static FindObjectViewModel Find(Phone phone) => (FindObjectViewModel)phone.CurrentPage.BindingContext;

    static T Local<T>() => Startup.ServiceProvider.GetRequiredService<T>();

    static void Search(Phone phone, string text)
    {
        phone.Type("Szukaj", text);
        phone.Tap("Szukaj");
        phone.WaitUntil(() => !Find(phone).IsBusy || phone.OpenAlert != null);
    }

    [Fact]
    public void Choosing_a_site_found_remotely_downloads_it_and_opens_add_picture_on_it()
    {
        using var session = PhoneSession.SignedIn();
        var phone = session.Phone;
        phone.Tap("Znajdź obiekt");

        Search(phone, "apteka");
        Assert.Equal(new[] { "1006", "1007" }, Find(phone).SearchResults.Select(o => o.CommissionObjectID).OrderBy(id => id));
        phone.Select("Łódź");
        phone.Tap("Wybierz");

        phone.WaitUntil(() => phone.CurrentPage is AddPicturePage page
                              && ((AddPictureViewModel)page.BindingContext).SelectedCommisionObject?.CommissionObjectID == "1006");
        Assert.Equal("103", Local<IDataCommissionObject>().GetItemAsync("1006").Result.CommissionId);
        var element = Local<IElementDatabase>().GetItemsAsync("1006").Result.Single();
        Assert.Equal((9008, 2), (element.CommissionObjectElementID, element.QtyMounted));
        Assert.Equal(new[] { "308", "309" }, Local<IQuestionDatabase>().GetItemsAsync().Result
            .Where(q => q.CommissionID == 103).Select(q => q.CommissionQuestionID).OrderBy(id => id));
        Assert.Equal("13", Local<IDataCommission>().GetItemAsync("103").Result.CustomerId);
        Assert.NotNull(Local<ICustomerDatabase>().GetItemAsync("13").Result);

        // The local search covers downloaded sites only.
        phone.Back();
        phone.Toggle("Szukaj lokalnie");
        Search(phone, "Apteka");
        Assert.Equal("1006", Find(phone).SearchResults.Single().CommissionObjectID);
    }

    [Fact]
    public void Nothing_found_says_so_and_clearing_the_text_leaves_nothing_to_choose()
    {
        using var session = PhoneSession.SignedIn();
        var phone = session.Phone;
        phone.Tap("Znajdź obiekt");

        Search(phone, "zzz");
        Assert.Equal("W bazie zdalnej nic nie znaleziono", phone.OpenAlert.Message);
        phone.Answer(true);

        Search(phone, "apteka");
        phone.Select("Łódź");
        phone.Type("Szukaj", "");
        Assert.Empty(Find(phone).SearchResults);
        phone.Tap("Wybierz");
        Assert.Equal("Nie wybrano obiektu", phone.OpenAlert.Message);
        phone.Answer(true);

        // A site that cannot be downloaded is not opened.
        Search(phone, "apteka");
        phone.Select("Wrocław");
        BackOfficeFixture.Current.Stop();
        phone.Tap("Wybierz");
        phone.WaitUntil(() => !Find(phone).IsBusy);
        Assert.IsType<FindObjectPage>(phone.CurrentPage);
        Assert.Equal("Nie pobrano obiektu 1007", Find(phone).StatusInfo);
    }
}
