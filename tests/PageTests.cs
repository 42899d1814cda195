// End-to-end tests of Default.aspx through the start script, with tests/data.sql: organisation 1 is
// "ООО Альфа", 2 "ООО Бета"; ivanov (viv false) and petrov (viv true) work in the department
// "Канцелярия"; sidorov has no login9 row.
public class PageTests : IClassFixture<Site>
{
    [Fact]
    public void SignedInUserOpensThePageWithItsLists()
    {
        var page = Browser.SignIn("ivanov");

        Assert.Equal(new[] { "Входящие", "Исходящие", "Внутренние" }, page.Options("DropDownList1").Select(o => o.Text));
        Assert.Equal(new[] { "ООО Альфа", "ООО Бета" }, page.Options("DropDownList2").Select(o => o.Text));
        Assert.Equal(new[] { "Все", "Не исполненные", "На контроле", "Исполненные" }, page.Options("DropDownList3").Select(o => o.Text));
        Assert.Contains("id=\"Panel3\"", page.Html);
    }

    [Fact]
    public void ChoosingAnOrganisationShowsItsDocumentsOnly()
    {
        var page = Browser.SignIn("ivanov").Choose("DropDownList2", "ООО Бета");
        Assert.Equal(new[] { "201" }, page.Numbers("GridView1"));

        page.Choose("DropDownList2", "ООО Альфа");
        Assert.Equal(new[] { "103", "102", "101" }, page.Numbers("GridView1"));
    }

    [Fact]
    public void SwitchingRegisterShowsItsGridAndHidesTheOthers()
    {
        var page = Browser.SignIn("ivanov").Choose("DropDownList1", "Исходящие");

        Assert.Equal(new[] { "303", "302", "301" }, page.Numbers("GridView2"));
        Assert.Null(page.Grid("GridView1"));
        Assert.Null(page.Grid("GridView3"));
    }

    [Fact]
    public void ChoosingAStatusShowsOnlyItsDocuments()
    {
        var page = Browser.SignIn("ivanov").Choose("DropDownList3", "Не исполненные");

        Assert.Equal(new[] { "103", "101" }, page.Numbers("GridView1"));
    }

    [Theory]
    [InlineData("ivanov", new[] { "103", "102", "101" })] // viv false: every document of the organisation
    [InlineData("petrov", new[] { "102", "101" })] // viv true: own name or department in pop1..pop5
    [InlineData("sidorov", new[] { "103" })] // no login9 row: own documents only
    public void UsersSeeTheDocumentsTheirAccessAllows(string user, string[] expected)
    {
        var page = Browser.SignIn(user).Choose("DropDownList2", "ООО Бета").Choose("DropDownList2", "ООО Альфа");

        Assert.Equal(expected, page.Numbers("GridView1"));
    }

    [Theory]
    [InlineData("Входящие", "GridView1", "1")] // dsnk0 and ktr
    [InlineData("Исходящие", "GridView2", "3")] // datisp0 and kon
    [InlineData("Внутренние", "GridView3", "5")] // datisp0 and kon
    public void EachStatusFiltersOnTheRegistersOwnColumns(string register, string grid, string first)
    {
        var page = Browser.SignIn("ivanov").Choose("DropDownList1", register);

        page.Choose("DropDownList3", "Не исполненные");
        Assert.Equal(new[] { first + "03", first + "01" }, page.Numbers(grid));
        page.Choose("DropDownList3", "На контроле");
        Assert.Equal(new[] { first + "01" }, page.Numbers(grid));
        page.Choose("DropDownList3", "Исполненные");
        Assert.Equal(new[] { first + "02" }, page.Numbers(grid));
        page.Choose("DropDownList3", "Все");
        Assert.Equal(new[] { first + "03", first + "02", first + "01" }, page.Numbers(grid));
    }

    [Fact]
    public void DatesShowAsDayMonthYearAndPlacesAsNumbers()
    {
        var rows = Browser.SignIn("ivanov").Choose("DropDownList3", "Не исполненные").Choose("DropDownList3", "Все").Grid("GridView1");

        var row = rows.Single(r => r["nom"] == "101");
        Assert.Equal(("07.05.2023", "01.06.2023", "123"), (row["datt"], row["dkk"], row["nmm"]));
        Assert.Equal("0", rows.Single(r => r["nom"] == "102")["nmm"]); // '1e5': ISNUMERIC, but not digits and signs only
    }
}
