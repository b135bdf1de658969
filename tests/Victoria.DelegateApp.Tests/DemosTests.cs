/*
 * Covers demos, kit assignments and kit availability through phone sessions whose backend store
 * the tests read and edit between commands, either to stage a case or to check what changed. Date
 * formats with the invariant culture, so the day, month and time separators do not depend on the
 * machine, while month titles use the current culture. CachedCount reads the app's demo cache
 * through the running Prism container, so it only works while a session is alive. The tests check
 * that answering no leaves the store unchanged, that a refused assignment changes nothing, and
 * that the availability colours follow the backend's warning ratio.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Backend;
using Prism;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class DemosTests
    {
        static string Date(DateTime d, string format) => d.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// GetResult blocks on the asynchronous cache read so the helper can be used in a
        /// synchronous assertion.
        /// </summary>
        static int CachedCount(string key) =>
            PrismApplicationBase.Current.Container.Resolve<ICacheManager>()
                .GetObjectAsync<HasMoreCollectionResponse<DemoDto>>(key).GetAwaiter().GetResult().Results.Count;

        [Fact]
        public void DemosAreListedByMonthAndOpenWithTheirDetailAndLocations()
        {
            using var session = new PhoneSession();
            var store = BackendHost.StoreOf(session.Backend);
            session.LogIn("alice");

            var screen = session.Do("menu", "tap Demo's");
            // The list opens on the month of this user's most recent demo, and a second page
            // exists until more is tapped.
            var newest = store.Demos.Where(d => d.UserId == "FR1001").Max(d => d.DemoDate);
            Assert.Contains(newest.ToString("MMMM yyyy"), screen);
            Assert.Contains("[Load More]", screen);
            Assert.DoesNotContain("[Load More]", session.Do("more"));

            screen = session.Do("type Zoeken Louis Vincent", "tap Robert Lea");
            // The search and the tapped row lead to demo 31, whose formatted date, status, shop,
            // code and name are all expected on its detail page.
            var demo = store.DemoById(31);
            Assert.Contains("=== DemoDetailPage ===", screen);
            foreach (var text in new[] { Date(demo.DemoDate, "dd/MM/yyyy"), "Toe te wijzen", "Boutique Morel", "50031", "Louis Vincent" })
                Assert.Contains(text, screen);
            // This demo has nothing before it, so tapping previous raises a message. Once it is
            // answered, the previous button is gone and the next button stays.
            Assert.Contains("Er is geen vorige demo.", session.Do("tap Vorige demo"));
            screen = session.Do("answer OK");
            Assert.DoesNotContain("[Vorige demo]", screen);
            Assert.Contains("[Volgende demo]", screen);

            demo = store.DemoById(23);
            session.Do("back", "type Zoeken KIT-A4", "tap Mercier Lina");
            screen = session.Do("tap Vorige demo", "tap Volgende demo");
            // KitNeighbour with true and with false gives the two neighbouring demos of demo 23.
            // Both of their dates, with times, must appear in the output of the two taps, and no
            // navigation button may appear in it.
            Assert.Contains(Date(store.KitNeighbour(demo, true).DemoDate, "dd/MM/yyyy HH:mm"), screen);
            Assert.Contains(Date(store.KitNeighbour(demo, false).DemoDate, "dd/MM/yyyy HH:mm"), screen);
            Assert.DoesNotContain("demo]", screen);

            screen = session.Do("back", "tap icon_add.png");
            Assert.Contains("=== DemoDetailPage ===", screen);
            // A new demo form is prefilled with today's date and the to-be-assigned status.
            Assert.Contains(Date(DateTime.Now, "dd/MM/yyyy"), screen);
            Assert.Contains("Toe te wijzen", screen);
        }

        [Fact]
        public void AnRsRefusesAffectsAndUnaffectsDemosAfterConfirming()
        {
            using var session = new PhoneSession();
            var store = BackendHost.StoreOf(session.Backend);
            session.LogIn("romain");
            session.Do("menu", "tap Toewijzingen");
            // Snapshot of every demo's status, so changed lists only the demos whose status moved
            // since. It is taken again before the assignment steps.
            var before = store.Demos.ToDictionary(d => d.Id, d => d.StatusId);
            Func<Demo[]> changed = () => store.Demos.Where(d => d.StatusId != before[d.Id]).ToArray();

            Assert.Contains("Wilt u deze demo weigeren?", session.Do("tap Weigeren"));
            session.Do("answer Nee");
            Assert.Empty(changed());
            // Counting the refuse buttons before confirming lets the test check that exactly one
            // row left the list.
            var weigeren = Regex.Matches(session.Screen, "Weigeren").Count;
            var screen = session.Do("tap Weigeren", "answer Ja");
            Assert.Equal(Store.Refused, Assert.Single(changed()).StatusId);
            Assert.Equal(weigeren - 1, Regex.Matches(screen, "Weigeren").Count);

            before = store.Demos.ToDictionary(d => d.Id, d => d.StatusId);
            session.Do("tap Toe te wijzen", "tap Bekijken");
            // Confirming the offered kit sets the demo to Affected with KIT-A1 in the store, and
            // the page then shows it as assigned without an assign button.
            Assert.Contains("Kit KIT-A1 aan deze demo toewijzen?", session.Do("tap Toewijzen"));
            screen = session.Do("answer Ja");
            var demo = Assert.Single(changed());
            Assert.Equal((Store.Affected, "KIT-A1"), (demo.StatusId, demo.Kit));
            Assert.Contains("Toegewezen", screen);
            Assert.DoesNotContain("[Toewijzen]", screen);

            Assert.Contains("Wilt u de toewijzing van deze demo opheffen?", session.Do("tap Toewijzing opheffen"));
            screen = session.Do("answer Ja");
            // Unassigning returns the demo to to-be-assigned with no kit, and its row with date
            // and time leaves the screen.
            Assert.Equal((Store.ToBeAffected, null), (demo.StatusId, demo.Kit));
            Assert.Contains("Toe te wijzen", screen);
            Assert.DoesNotContain(Date(demo.DemoDate, "dd/MM/yyyy - HH:mm"), screen);

            // Editing the store directly and refreshing brings the dated row back, so the page
            // reloads its list from the backend on refresh.
            demo.StatusId = Store.Affected;
            demo.Kit = "KIT-A2";
            Assert.Contains(Date(demo.DemoDate, "dd/MM/yyyy - HH:mm"), session.Do("refresh"));
        }

        [Fact]
        public void KitsAvailabilityShowsEachMonthFromTheBackend()
        {
            using var session = new PhoneSession();
            var store = BackendHost.StoreOf(session.Backend);
            session.LogIn("alice");

            var screen = session.Do("menu", "tap Beschikbaarheid kits");
            Assert.Contains(DateTime.Today.ToString("MMMM yyyy"), screen);
            // Today's line shows the morning slot. After > moves to the first of next month,
            // today's line no longer appears.
            Assert.Contains(DateTime.Today.ToString("ddd dd/MM") + ": 08:00-11:00", screen);

            var next = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
            screen = session.Do("tap >");
            Assert.Contains(next.ToString("MMMM yyyy"), screen);
            Assert.Contains(next.ToString("ddd dd/MM") + ": ", screen);
            Assert.DoesNotContain(DateTime.Today.ToString("ddd dd/MM") + ": ", screen);

            var day = next.AddDays(14);
            // The fifteenth of next month is cleared and given one affected demo at nine. After
            // refresh its morning slot shows three of four kits.
            store.Demos.RemoveAll(d => d.DemoDate.Date == day);
            store.Demos.Add(new Demo { Id = 9001, UserId = "FR1001", DemoDate = day.AddHours(9), StatusId = Store.Affected, Kit = "KIT-A1" });
            Assert.Contains(day.ToString("ddd dd/MM") + ": 08:00-11:00 3/4 kits", session.Do("refresh"));
        }

        [Fact]
        public void TheDemosCacheHoldsTheUnfilteredPagesLoaded()
        {
            using var session = new PhoneSession();
            session.LogIn("alice");

            session.Do("menu", "tap Demo's");
            // The key is the user id followed by _Demos. The first page caches 50 demos and more
            // adds the remaining 10, while refresh brings the cache back to the first page alone.
            Assert.Equal(50, CachedCount("FR1001_Demos"));
            session.Do("more");
            Assert.Equal(60, CachedCount("FR1001_Demos"));
            Assert.Contains("[Load More]", session.Do("refresh"));
            Assert.Equal(50, CachedCount("FR1001_Demos"));

            // After a refresh, more asks for the second page again.
            Assert.DoesNotContain("[Load More]", session.Do("more"));
            Assert.Equal(60, CachedCount("FR1001_Demos"));

            // Search results are shown alone and never cached.
            Assert.DoesNotContain("Laurent Tom", session.Do("type Zoeken Robert"));
            Assert.Equal(60, CachedCount("FR1001_Demos"));
        }

        [Fact]
        public void AFailedAffectationChangesNothingAndUnaffectingAnotherDemoFreesItsKit()
        {
            using var session = new PhoneSession();
            var store = BackendHost.StoreOf(session.Backend);
            session.LogIn("romain");
            session.Do("menu", "tap Toewijzingen", "tap Toe te wijzen", "tap Bekijken");
            // Picks the earliest to-be-assigned demo whose date and time appear on consecutive
            // lines of the current screen, meaning the one the detail page shows.
            var demo = store.Demos.Where(d => d.StatusId == Store.ToBeAffected).OrderBy(d => d.DemoDate)
                .First(d => session.Screen.Contains(Date(d.DemoDate, "dd/MM/yyyy") + "\n" + Date(d.DemoDate, "HH:mm")));

            // Another demo takes KIT-A1 that day behind the page's back: the server refuses.
            var other = store.Demos.First(d => d.Id != demo.Id && d.StatusId == Store.ToBeAffected);
            (other.DemoDate, other.StatusId, other.Kit) = (demo.DemoDate.Date.AddHours(22), Store.Affected, "KIT-A1");
            // After the refusal, the store keeps the demo unassigned with no kit and the page
            // keeps its to-be-assigned status.
            var screen = session.Do("tap Toewijzen", "answer Ja");
            Assert.Equal((Store.ToBeAffected, null), (demo.StatusId, demo.Kit));
            Assert.Contains("Toe te wijzen", screen);

            // Unaffecting the other demo's kit frees it on the backend and on the page; this demo stays as it was.
            screen = session.Do("refresh", "tap Toewijzing opheffen", "answer Ja");
            // The refresh puts the other demo's assignment on the page so its unassign button can
            // be tapped. Afterwards its kit is cleared and the assign button shows again.
            Assert.Equal((Store.ToBeAffected, null), (other.StatusId, other.Kit));
            Assert.Equal(Store.ToBeAffected, demo.StatusId);
            Assert.DoesNotContain(Date(other.DemoDate, "dd/MM/yyyy - HH:mm"), screen);
            Assert.Contains("[Toewijzen]", screen);
        }

        [Fact]
        public void AvailabilityIsFlaggedPastTheBackendsWarningRatio()
        {
            using var session = new PhoneSession();
            var store = BackendHost.StoreOf(session.Backend);
            session.LogIn("alice");
            session.Do("menu", "tap Beschikbaarheid kits", "tap >");

            // Four kits, a warning ratio of 0.75 from the backend (the page's own default is 0.8).
            var day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(9);
            store.Demos.RemoveAll(d => d.DemoDate.Date == day || d.DemoDate.Date == day.AddDays(1));
            var id = 9000;
            // Adds count affected demos at the given hour, one per kit in list order, with ids
            // counting up from 9001.
            void Take(int hour, int count)
            {
                foreach (var kit in new[] { "KIT-A1", "KIT-A2", "KIT-A3", "KIT-A4" }.Take(count))
                    store.Demos.Add(new Demo { Id = ++id, UserId = "FR1001", DemoDate = day.AddHours(hour), StatusId = Store.Affected, Kit = kit });
            }
            Take(9, 2);
            Take(14, 3);
            Take(20, 4);

            var line = session.Do("refresh").Split('\n').Single(l => l.StartsWith(day.ToString("ddd dd/MM")));
            // With four kits, two taken leaves 2/4 and stays green. Three taken is a ratio of
            // 0.75, which turns orange at the backend's 0.75 but would stay under the page's 0.8.
            // All four taken shows red.
            Assert.Contains("08:00-11:00 2/4 kits beschikbaar (Green)", line);
            Assert.Contains("11:00-17:30 1/4 kits beschikbaar (Orange)", line);
            Assert.Contains("17:30-23:59 0/4 kits beschikbaar (Red)", line);
            Assert.Contains("08:00-11:00 4/4 kits beschikbaar (Green)", session.Screen.Split('\n').Single(l => l.StartsWith(day.AddDays(1).ToString("ddd dd/MM"))));
        }
    }
}
