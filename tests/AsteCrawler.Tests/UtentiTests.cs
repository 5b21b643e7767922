/*
 * Tests user management through the page and through UserService: create, filter, edit, delete,
 * lookup by id, CSV export and query-string building. The page test relies on the signed-in user
 * being the only one at the start.
 */
using APIModels.User;
using AsteCrawler.Pages;
using AsteCrawler.Service;
using AsteCrawler.Service.Common;
using Bunit;
using Xunit;

namespace AsteCrawler.Tests;

public class UtentiTests : AppTestContext
{
    [Fact]
    public async Task User_management_creates_filters_edits_and_deletes_users()
    {
        await SignIn();
        var page = Render<UserManagment>();
        // The single row is the signed-in user.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));

        await page.Find("button.btn-primary").ClickAsync();
        await page.Find("form").SubmitAsync();
        Assert.Equal("L'email è obbligatoria", page.Find(".validation-message").TextContent);
        await page.Find("#userEmail").ChangeAsync("mario@example.it");
        await page.Find("#userPassword").ChangeAsync("Segreta1");
        await page.Find("form").SubmitAsync();
        Assert.Equal(2, page.FindAll("tbody tr").Count);

        await page.Find("input[placeholder=Email]").ChangeAsync("mario");
        // ClickAsync(new()) passes default mouse event arguments.
        await page.Find(".col-md-4 button").ClickAsync(new());
        Assert.Equal("mario@example.it", page.Find("tbody td").TextContent);

        await page.Find("tbody button").ClickAsync();
        await page.Find("#userEmail").ChangeAsync("mario.rossi@example.it");
        await page.Find("form").SubmitAsync();
        Assert.Equal("mario.rossi@example.it", page.Find("tbody td").TextContent);
        // Signing in with the new email and the old password proves the edit renamed the login and
        // kept the password.
        await SignIn("mario.rossi@example.it", "Segreta1");

        await page.FindAll("tbody button")[1].ClickAsync(new());
        // The filtered list, which showed only the edited user, must be empty after the delete,
        // with one user left in Store.
        Assert.Empty(page.FindAll("tbody tr"));
        Assert.Single(Store.Users);
    }

    [Fact]
    public async Task User_service_gets_a_user_and_exports_the_filtered_list()
    {
        await SignIn();
        var users = Service<UserService>();
        var id = await users.CreateUser(new UserModelResource { Email = "anna@example.it", Password = "Segreta1" });

        Assert.Equal("anna@example.it", (await users.GetUserById(id.Value)).UserName);
        var export = await users.ExportUsers(new UserModelQuery { Email = ["anna"] });
        Assert.Equal(("utenti.csv", "text/csv"), (export.FileName, export.ContentType));
        // The CSV uses semicolons, a header row and \n line endings, and the user name equals the
        // email.
        Assert.Equal($"Id;Email;UserName\n{id};anna@example.it;anna@example.it\n", System.Text.Encoding.UTF8.GetString(export.FileContents));
    }

    [Fact]
    public void Query_string_repeats_list_values_and_skips_nulls()
    {
        var query = QueryHelpers.ToQueryString(new UserModelQuery { Page = 2, PageSize = 10, Email = ["a@x.it", "b x"] });

        // Null properties are left out, each list value repeats its key, @ is encoded as %40 and a
        // space as +.
        Assert.Equal("Page=2&PageSize=10&Email=a%40x.it&Email=b+x", query);
    }
}
