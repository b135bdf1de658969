/*
 * Drives a simulated phone session through the catalog screens with command strings and checks the
 * screen text it returns against the backend's in-memory article store. Codes reduces a screen to
 * its article group codes, so the assertions compare codes rather than layout. The tests cover
 * choosing a category, switching to the grid, searching and opening an article. They also check
 * which catalog tap matches which article filter, and paging with Load More, including paging
 * after a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Backend;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class CatalogTests
    {
        /// <summary>
        /// Multiline makes ^ and $ match at each line break, so a code counts only when it fills a
        /// whole line. A line reading BAG102 counts, but a picture path that contains BAG102.jpg
        /// does not.
        /// </summary>
        static List<string> Codes(string screen) =>
            Regex.Matches(screen, @"^[A-Z]{3}\d{3}$", RegexOptions.Multiline).Select(m => m.Value).ToList();

        [Fact]
        public void AUserPicksACategorySwitchesToGridSearchesAndOpensAnArticle()
        {
            using var session = new PhoneSession();
            session.LogIn("alice");

            // After the view mode icon is tapped, the screen is expected to carry the
            // high-resolution picture path of the article.
            var screen = session.Do("menu", "tap Catalogus", "tap Ringen", "tap icon_viewmode_onebyone_off.png");
            Assert.Contains("/articles/high/BAG102.jpg", screen);
            Assert.Equal(new[] { "BAG102" }, Codes(session.Do("type Search... bague")));

            screen = session.Do("tap BAG102", "tap BAG102-2");
            Assert.Contains("=== BAG102 ===", screen);
            Assert.Contains("Bague email T2", screen);
            Assert.Contains("=== Catalogus ===", session.Do("back"));
        }

        [Fact]
        public void CollectionAndPromotionsAreAskedForAsATypeOtherCategoriesByTheirId()
        {
            using var session = new PhoneSession();
            var articles = BackendHost.StoreOf(session.Backend).Articles;
            List<string> Of(Func<Article, bool> rule) => articles.Where(rule).Select(a => a.GroupCode).OrderBy(c => c).ToList();
            List<string> Shown(string tap) => Codes(session.Do(tap)).OrderBy(c => c).ToList();
            session.LogIn("alice");
            session.Do("menu", "tap Catalogus");

            Assert.Equal(Of(a => a.TypeId == 1), Shown("tap Collectie"));
            Assert.Equal(Of(a => a.TypeId == 3), Shown("tap Promoties"));
            Assert.Equal(Of(a => a.CategoryId == 9), Shown("tap Horloges"));
            Assert.Equal(Of(a => a.IsNew), Shown("tap Nieuw"));
        }

        [Fact]
        public void MoreLoadsTheNextPageUntilThereIsNoneAlsoAfterAReload()
        {
            using var session = new PhoneSession();
            var total = BackendHost.StoreOf(session.Backend).Articles.Count;
            session.LogIn("alice");

            var screen = session.Do("menu", "tap Catalogus");
            // The first load shows fifty codes plus a Load More button. A single more then reaches
            // every article in the store, so the store must hold more than fifty articles and no
            // more than two pages of them.
            Assert.Equal(50, Codes(screen).Count);
            Assert.Contains("[Load More]", screen);

            screen = session.Do("more");
            Assert.Equal(total, Codes(screen).Distinct().Count());
            Assert.DoesNotContain("[Load More]", screen);

            // Leaving the list for another category and coming back resets paging, so one more
            // must again reach the full count. Distinct keeps a code that appears twice after the
            // pages are appended from being counted twice.
            screen = session.Do("tap Nieuw", "tap Alles", "more");
            Assert.Equal(total, Codes(screen).Distinct().Count());
        }
    }
}
