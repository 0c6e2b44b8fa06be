/*
 * Each test starts a fresh Browser, which is a new cookie session, against the site that the
 * shared Site fixture runs. It opens the part with a query string that names the server and the
 * grid definition. It then posts searches, header sorts and pager events back to the page. Each
 * test checks the part ids of the rows in order, the "Page x of y" text and the text of the error
 * box.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Aras.WebParts.Tests
{
    public class ItemGridTests : IClassFixture<Site>
    {
        /// <summary>
        /// Url points the part at the Innovator server that Site starts, and SharePointGrid names
        /// the grid definition to load.
        /// </summary>
        private const string Parts = "Url=" + Site.ServerUrl + "&SharePointGrid=Parts";
        /// <summary>
        /// This is the pager's generated UniqueID, so it depends on the order of the part's child
        /// controls. A control added ahead of it changes the id, and these postbacks would then
        /// reach nothing.
        /// </summary>
        private const string Pager = "ItemGrid$ctl03";

        [Fact]
        public void GridOnOpenShowsEachColumnByItsType()
        {
            string html = new Browser().Open(Parts + "&IsAutoSearch=true").Html;

            Assert.Equal(new[] { "Part Number", "Name", "Owner", "Manager", "Released", "Created" },
                Regex.Matches(html, @"Sort\$\w+&#39;\)"">([^<]+)</a></th>").Select(m => m.Groups[1].Value));
            string row = Regex.Match(html, "<tr>\\s*<td.*?</tr>", RegexOptions.Singleline).Value;
            string opener = Site.ServerUrl + "/Client/item_opener.htm?StartItem=";
            // Item columns link through item_opener.htm with Type:id and fromsite set to the
            // site's origin, and the & is HTML-encoded.
            Assert.Contains($"<a href=\"{opener}Part:PART-1&amp;fromsite=http://127.0.0.1:18080\" target=\"aras_item_opener\">P-1001</a>", row);
            Assert.Contains($"<a href=\"{opener}Identity:ID-ALICE&amp;fromsite=http://127.0.0.1:18080\" target=\"aras_item_opener\">Alice Smith</a>", row);
            // The Manager column shows its keyed name as plain cell text, with no link.
            Assert.Contains(">Bob Jones</td>", row);
            Assert.Matches("<td align=\"center\"[^>]*>Yes</td>", row);
            // Booleans are centred as Yes or No, and dates are right-aligned as MM/dd/yyyy.
            Assert.Matches("<td align=\"right\"[^>]*>01/15/2024</td>", row);
            Assert.Contains(">No</td>", html);
        }

        [Fact]
        public void WithoutAutoSearchTheGridFillsOnSearch()
        {
            Browser browser = new Browser().Open(Parts);
            // Without IsAutoSearch the first render has no rows until a search runs.
            Assert.Equal("", browser.Rows());

            browser.Search("");
            Assert.Equal("PART-1,PART-2", browser.Rows());
            // The grid shows two rows a page, so this result spans three pages.
            Assert.Equal("Page 1 of 3", browser.Pager);
            browser.Event("ItemGrid$ArasItemGrid", "Sort$name");
            // One click on the Name header sorts ascending, and page 1 then holds PART-4 and
            // PART-2.
            Assert.Equal("PART-4,PART-2", browser.Rows());
        }

        [Fact]
        public void SearchMatchesTextKeyedNamesAndYesOrNo()
        {
            Browser browser = new Browser().Open(Parts + "&IsAutoSearch=true");

            browser.Search("BOLT");
            Assert.Equal("PART-1", browser.Rows());
            // The search is case-insensitive and also matches the keyed names of referenced items.
            // "carol" finds parts through such a name.
            browser.Search("carol");
            Assert.Equal("PART-3,PART-4", browser.Rows());
            // "no" matches the No of a boolean column.
            browser.Search("no");
            Assert.Equal("PART-2,PART-4", browser.Rows());
            browser.Search("nothing like it");
            Assert.Equal("", browser.Rows());
            // A search that finds nothing gives an empty grid, not an error.
            Assert.Equal("", browser.Errors);

            browser.Search("yes");
            Assert.Equal("PART-1,PART-3", browser.Rows());
            // The pager keeps the current filter. Three matches at two a page put PART-5 alone on
            // page 2 of 2.
            browser.Event(Pager, "nextpage");
            Assert.Equal("PART-5", browser.Rows());
            Assert.Equal("Page 2 of 2", browser.Pager);
        }

        [Fact]
        public void PagerMovesBetweenPagesAndHidesWhenAllRowsFit()
        {
            Browser browser = new Browser().Open(Parts + "&IsAutoSearch=true");
            Assert.Equal("Page 1 of 3", browser.Pager);
            // The first page renders no previous-page postback.
            Assert.DoesNotContain("previouspage", browser.Html);

            browser.Event(Pager, "nextpage");
            Assert.Equal("PART-3,PART-4", browser.Rows());
            Assert.Equal("Page 2 of 3", browser.Pager);
            browser.Event(Pager, "previouspage");
            Assert.Equal("PART-1,PART-2", browser.Rows());

            browser.Search("hex");
            Assert.Equal("PART-1,PART-5", browser.Rows());
            // Two rows fit one page, so no pager text is rendered.
            Assert.Equal("", browser.Pager);
        }

        [Fact]
        public void HeaderSortsAscendingThenDescending()
        {
            Browser browser = new Browser().Open(Parts + "&IsAutoSearch=true");

            browser.Event("ItemGrid$ArasItemGrid", "Sort$name");
            Assert.Equal("PART-4,PART-2", browser.Rows());
            // A second click on the same header reverses the order, so page 1 becomes PART-3 and
            // PART-5.
            browser.Event("ItemGrid$ArasItemGrid", "Sort$name");
            Assert.Equal("PART-3,PART-5", browser.Rows());
        }

        [Fact]
        public void ServerErrorsGoToTheRedBox()
        {
            // Db=Nowhere names a database that the server refuses at login. The box shows the
            // part's message and the database name.
            Browser browser = new Browser().Open(Parts + "&IsAutoSearch=true&Db=Nowhere");
            Assert.Contains("Failed login to Innovator", browser.Errors);
            Assert.Contains("Nowhere", browser.Errors);

            browser = new Browser().Open("Url=" + Site.ServerUrl + "&SharePointGrid=Missing&IsAutoSearch=true");
            Assert.Contains("Failed to get definition of the 'SharePoint Grid' with name 'Missing'", browser.Errors);
        }

        [Fact]
        public void WithoutGridNameThePartShowsNothing()
        {
            // Without SharePointGrid the part renders neither the grid nor the filter box, and it
            // reports no error.
            Browser browser = new Browser().Open("Url=" + Site.ServerUrl + "&IsAutoSearch=true");

            Assert.DoesNotContain("ArasItemGrid", browser.Html);
            Assert.DoesNotContain("ArasFilterTxt", browser.Html);
            Assert.Equal("", browser.Errors);
        }

        [Fact]
        public void AsynchronousSearchUpdatesThePanel()
        {
            Browser browser = new Browser().Open(Parts + "&IsAutoSearch=true");
            Assert.Contains("Sys.WebForms.PageRequestManager._initialize('ctl02'", browser.Html);
            // The submit wrapper must appear as a plain statement on its own line and not as a
            // returned value.
            Assert.Contains("\n_spFormOnSubmitWrapper();\n", browser.Html);
            Assert.DoesNotContain("return _spFormOnSubmitWrapper", browser.Html);

            string delta = browser.Search("washer", async: true);
            // A partial-rendering answer begins with a length and a pipe, and it carries the panel
            // ItemGrid_ctl00 with the filtered rows.
            Assert.Matches(@"^\d+\|", delta);
            Assert.Contains("|updatePanel|ItemGrid_ctl00|", delta);
            Assert.Equal("PART-2", Browser.Rows(delta));
        }
    }
}
