// ServicesClient (selrorex/Code) against the back-office stand-in; seed user jkowalski/haslo1.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using selrorex.Code;
using selrorex.Models;
using Xunit;

namespace selrorex.Tests;

/// <summary>
/// Sharing the BackOffice collection makes these tests run one at a time with the other tests that
/// set the app's static Settings.
/// </summary>
[Collection(BackOfficeCollection.Name)]
public class ServicesClientTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own client, and
    /// LastResponse shows only that test's requests.
    /// </summary>
    readonly ServicesClient client;

    public ServicesClientTests(BackOfficeFixture backOffice)
    {
        // This check runs before any request is made, so a Settings.ProductionAPI that differs
        // from the fixture's URL fails the test before any credentials are sent.
        Assert.Equal(backOffice.Url, Settings.ProductionAPI); // never a remote address
        Settings.CurrentUser = null;
        client = new ServicesClient();
    }

    async Task<UserLogin> Login(string password = "haslo1")
    {
        // As LoginViewModel does: the answered user becomes CurrentUser and its token is sent from then on.
        return Settings.CurrentUser = await client.login(new UserLogin { UserID = "jkowalski", Password = password });
    }

    [Fact]
    public async Task Login_with_right_password_returns_a_token()
    {
        var user = await Login();
        Assert.Equal("jkowalski", user.UserID);
        Assert.False(string.IsNullOrEmpty(user.Token));
    }

    [Fact]
    public async Task Login_with_wrong_password_returns_null()
    {
        // A refused login yields null, yet the raw reply kept in LastResponse still carries a
        // Message field.
        Assert.Null(await Login("zle-haslo"));
        Assert.Contains("Message", client.LastResponse.Content);
    }

    [Fact]
    public async Task Commissions_after_login_are_the_users_own()
    {
        await Login();
        var commissions = await client.GetCommissionAsync();
        Assert.Equal(new[] { "101", "102" }, commissions.Select(c => c.CommissionId).OrderBy(id => id));
    }

    [Fact]
    public async Task Commissions_without_a_token_are_refused()
    {
        // This user has no Token, so the server answers 401. The client turns that into null, and
        // LastResponse keeps the status.
        Settings.CurrentUser = new UserLogin { UserID = "jkowalski" };
        Assert.Null(await client.GetCommissionAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, client.LastResponse.StatusCode);
    }

    [Fact]
    public async Task GetObjectByIdAsync_finds_a_site_assigned_to_nobody()
    {
        await Login();
        var site = await client.GetObjectByIdAsync("1006");
        Assert.Equal("103", site.CommissionId);
        Assert.Equal("Łódź", site.City);
    }

    [Fact]
    public async Task GetMessagesAsync_with_nothing_new_returns_null()
    {
        await Login();
        // The same call finds messages after an early date but returns null after a far-future one
        // while the reply says OK, so null here means nothing new rather than a failed request.
        Assert.NotEmpty(await client.GetMessagesAsync(new DateTime(2020, 1, 1)));
        Assert.Null(await client.GetMessagesAsync(new DateTime(2100, 1, 1)));
        Assert.Contains("\"Message\":\"OK\"", client.LastResponse.Content);
    }
}
