// The data-database rules the jobs rest on, through the app's own database classes on a real SQLite
// file in the fixture's temp folder.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using selrorex.Models;
using selrorex.Services;
using Xunit;

namespace selrorex.Tests;

/// <summary>
/// OpenDb writes the static Settings, so this class sits in the BackOffice collection with every
/// other test that touches Settings.
/// </summary>
[Collection(BackOfficeCollection.Name)]
public class DatabaseTests
{
    /// <summary>
    /// Production and CurrentUser are set before the database is constructed and initialised. Each
    /// test passes its own user name and so works on its own data file.
    /// </summary>
    static async Task<SqLiteDatabase> OpenDb(string user)
    {
        Settings.Production = 0;
        Settings.CurrentUser = new UserLogin { UserID = user };
        var db = new SqLiteDatabase();
        await db.Init();
        await db.InitDB();
        return db;
    }

    /// <summary>
    /// A template ties a question either to an element (elementId) or to a whole commission
    /// (commissionId). The flags choose which mounting state shows it, and the id doubles as the
    /// question text.
    /// </summary>
    static QuestionModel Template(string id, int elementId, int commissionId = 0, bool all = false, bool partial = false, bool none = false) =>
        new() { CommissionQuestionID = id, ElementID = elementId, CommissionID = commissionId, ShowIfAllMounted = all, ShowIfPartialMounted = partial, ShowIfNotMounted = none, Question = id };

    [Fact]
    public async Task Survey_is_built_from_templates_and_mounted_counts_then_kept()
    {
        var db = await OpenDb("survey");
        var questions = new QuestionDatabase(db);
        await questions.AddItemsAsync(new List<QuestionModel>
        {
            Template("all", 501, all: true), Template("partial", 501, partial: true), Template("none", 501, none: true),
            Template("always", 501), Template("other", 502), Template("site", 0, 101), Template("site102", 0, 102),
        });
        await new ElementDatabase(db).SaveAsync(new ObjectElement { CommissionId = "101", CommissionObjectID = "O1", ElementID = 501, QTY = 5, QtyMounted = 2 });

        // Element 501 on O1 has QTY 5 and QtyMounted 2, which is partly mounted. That keeps
        // "partial" and drops "all" and "none". "always" has no flags and stays. "other" is for
        // element 502, which O1 lacks. "site" matches commission 101, while "site102" does not.
        var survey = await questions.GetItemsAsync("O1", "101");
        Assert.Equal(new[] { "always", "partial", "site" }, survey.Select(q => q.CommissionQuestionID).OrderBy(id => id));
        // The built question's QuestionID joins commission, site and template id:
        // "101_O1_partial".
        Assert.Equal("101_O1_partial", survey.Single(q => q.CommissionQuestionID == "partial").QuestionID);

        var answered = survey.First();
        answered.Answer = "Tak";
        answered.IsAnswered = true;
        await questions.SaveResultAsync(answered);
        // Rebuilding after an answer is saved still gives three questions, with no duplicates, and
        // the saved answer is kept.
        var again = await questions.GetItemsAsync("O1", "101");
        Assert.Equal(3, again.Count);
        Assert.Equal("Tak", again.Single(q => q.QuestionID == answered.QuestionID).Answer);
    }

    [Fact]
    public async Task Settings_round_trip_with_their_type_and_fall_back_to_the_default()
    {
        var settings = new SettingDatabase(await OpenDb("settings"));
        // COUNT is written twice, so the read must return the later 8.
        await settings.SetValue("COUNT", 7);
        await settings.SetValue("FLAG", true);
        await settings.SetValue("NAME", "abc");
        await settings.SetValue("COUNT", 8);
        // SERVER is stored as the text "1" with Type INT and must come back as the int 1.
        await settings.AddItemsAsync(new List<SettingModel> { new() { KeyCode = "SERVER", SettingValue = "1", Type = "INT" } });

        Assert.Equal(8, await settings.GetValue("COUNT", 0));
        Assert.Equal(true, await settings.GetValue("FLAG", false));
        Assert.Equal("abc", await settings.GetValue("NAME", ""));
        Assert.Equal(1, await settings.GetValue("SERVER", 0));
        Assert.Equal(60, await settings.GetValue("MISSING", 60));
        // Storing null makes the read return null, not the supplied default. Only a missing key
        // (MISSING) falls back to the default.
        await settings.SetValue("NAME", null);
        Assert.Null(await settings.GetValue("NAME", ""));
    }

    [Fact]
    public async Task Unique_element_names_leave_out_what_the_site_already_has()
    {
        var elements = new ElementDatabase(await OpenDb("elements"));
        await elements.AddProductsAsync(new List<CommissionProduct>
        {
            new() { ElementID = 1, CommissionID = "101", ElementName = "Ekspozytor" },
            new() { ElementID = 2, CommissionID = "101", ElementName = "Listwa" },
            new() { ElementID = 3, CommissionID = "102", ElementName = "Kaseton" },
        });
        // Product 3 belongs to commission 102, and product 1 is already on O1, so Listwa is the
        // only name left.
        await elements.SaveAsync(new ObjectElement { CommissionId = "101", CommissionObjectID = "O1", ElementID = 1, ElementName = "Ekspozytor", QTY = 1 });

        var names = await elements.GetUniqueElementName("O1", "101");
        Assert.Equal("Listwa", Assert.Single(names).ElementName);
    }
}
