using AsteCrawler.Pages;
using Bunit;
using Xunit;

namespace AsteCrawler.Tests;

public class SignInTests : AppTestContext
{
    [Fact]
    public void Home_shows_login_then_the_dashboard_after_signing_in()
    {
        var home = Render<Home>();
        home.WaitForElement("#email").Change("admin@astecrawler.local");
        home.Find("#password").Change("Admin!2024");
        home.Find("form").Submit();

        home.WaitForAssertion(() => Assert.Contains("crea asta", home.Markup), TimeSpan.FromSeconds(5));
        Assert.True(LocalStorage.ContainsKey("authToken"));
    }
}
