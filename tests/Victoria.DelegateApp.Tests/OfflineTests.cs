/*
 * Checks the app without a network: screens fall back to cached lists under a banner, and network
 * actions do nothing. The first two tests drive the handset through PhoneSession and switch
 * connectivity with "offline" and "online". The third resolves the list services from the Prism
 * container and seeds the cache by hand. It then records, in order, the MessagingCenter messages
 * each service sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;
using Xamarin.Forms;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class OfflineTests
    {
        /// <summary>
        /// The text shown on screen while there is no connection.
        /// </summary>
        const string Banner = "Geen verbinding. Maak verbinding met internet.";

        [Fact]
        public void OfflineTheListsShowTheirCacheAndTheNetworkCommandsWaitUntilOnline()
        {
            using var session = new PhoneSession();
            var store = global::Backend.BackendHost.StoreOf(session.Backend);
            // Offline, the login button is disabled.
            Assert.Contains("[Aanmelden] (disabled)", session.Do("offline", "type Gebruikersnaam alice", "type Wachtwoord pass1234", "tap Aanmelden"));
            session.Do("online");
            // Logs in with remember me, so the later restart goes straight to an app with a menu.
            session.LogIn("alice", rememberMe: true);
            var catalog = session.Do("menu", "tap Catalogus");
            // Picks an article and a post that are on screen, to find them again on the
            // cache-backed screens.
            var article = store.Articles.First(a => catalog.Contains(a.GroupCode));
            var contacts = session.Do("menu", "tap Contacten");
            var news = session.Do("menu", "tap Nieuws");
            var post = store.Posts.First(p => news.Contains(p.Content));
            var likes = store.Posts.Sum(p => p.Likes.Count);

            // Offline, like, comment, more and refresh do nothing. The banner and the cached post
            // stay, no toast appears and the like total is unchanged.
            var screen = session.Do("offline", "tap icon_like.png", "tap icon_comment.png", "more", "refresh");
            Assert.True(screen.Contains(Banner) && screen.Contains(post.Content), screen);
            Assert.DoesNotContain("[Load More]", screen);
            Assert.DoesNotContain("> Toast", screen);
            Assert.Equal(likes, store.Posts.Sum(p => p.Likes.Count));

            screen = session.Do("restart", "menu", "tap Contacten");
            Assert.Contains(Banner, screen);
            // After the restart, every contacts line seen online except "[Load More]" and lines
            // starting with ">" comes back from the cache.
            Assert.All(contacts.Split('\n').Where(l => l != "[Load More]" && !l.StartsWith(">")), l => Assert.Contains(l, screen));
            Assert.Contains(article.GroupCode, session.Do("menu", "tap Catalogus"));

            // Changes the post on the backend under the store lock. Going online alone does not
            // reload the feed; a refresh does.
            lock (store.Lock) post.Content = "Back online";
            screen = session.Do("menu", "tap Nieuws", "online");
            Assert.DoesNotContain(Banner, screen);
            Assert.DoesNotContain("Back online", screen);
            screen = session.Do("refresh");
            Assert.True(screen.Contains("Back online") && screen.Contains("[Load More]"), screen);
        }

        [Fact]
        public void OfflineEachAffectationsFilterShowsItsOwnCachedList()
        {
            // Each demo still to be affected, and no other, can be refused.
            static bool OnlyToBeAffected(string screen) => Regex.Matches(screen, "Weigeren").Count == Regex.Matches(screen, "Bekijken").Count;
            using var session = new PhoneSession();
            session.LogIn("romain");
            // The all-statuses list holds demos that cannot be refused. The "Toe te wijzen" filter
            // shows only refusable ones.
            Assert.False(OnlyToBeAffected(session.Do("menu", "tap Toewijzingen")));
            Assert.True(OnlyToBeAffected(session.Do("tap Toe te wijzen")));

            // Offline, switching back to all statuses shows that filter's own cached list, not the
            // last one shown.
            var screen = session.Do("offline", "tap Alle statussen");
            Assert.Contains(Banner, screen);
            Assert.False(OnlyToBeAffected(screen));
        }

        [Fact]
        public async Task OfflineEachListServiceAlertsThenSendsItsCachedListAndStopsPaging()
        {
            using var session = new PhoneSession();
            session.LogIn("alice");
            session.Do("offline");
            var container = Prism.PrismApplicationBase.Current.Container;
            var cache = container.Resolve<ICacheManager>();
            var user = container.Resolve<IAppState>().UserInfo.UserId;
            var log = new List<string>();
            // Subscribes to a list's DataReceivedMessage on the empty message name and logs the
            // action with the ids of its items.
            void Record<T>(Func<T, object> id) => MessagingCenter.Subscribe<object, DataReceivedMessage<List<T>>>(this, string.Empty,
                (s, m) => log.Add(m.Action + ":" + string.Join(",", m.Data.Select(id))));
            MessagingCenter.Subscribe<object, NotConnectedAlertMessage>(this, string.Empty, (s, m) => log.Add("alert"));
            Record<PostDto>(p => p.Id);
            Record<DemoDto>(d => d.Id);
            Record<ContactDto>(c => c.Id);
            Record<ArticleDto>(a => a.Label);
            // Clears the log and expects the call to return false offline. Returns a copy of what
            // it logged.
            async Task<List<string>> Calls(Func<Task<bool>> call)
            {
                log.Clear();
                Assert.False(await call());
                return log.ToList();
            }
            try
            {
                // Seeds each service's cache key: the user id plus the service's suffix.
                await cache.InsertObjectAsync($"{user}_News", new PostsResponse { Results = { new PostDto { Id = 7 }, new PostDto { Id = 8 } }, HasMore = true });
                await cache.InsertObjectAsync($"{user}_Demos", new HasMoreCollectionResponse<DemoDto> { Results = { new DemoDto { Id = 3 } }, HasMore = true });
                await cache.InsertObjectAsync($"{user}_Contacts", new HasMoreCollectionResponse<ContactDto> { Results = { new ContactDto { Id = 5 } }, HasMore = true });
                await cache.InsertObjectAsync($"{user}_Articles_0_", new HasMoreCollectionResponse<ArticleDto> { Results = { new ArticleDto { Label = "Ring" } }, HasMore = true });
                // The affectations list gets no cache, so that call must log only the alert.
                await cache.RemoveObjectAsync($"{user}_Affectations__30");

                // Each service first alerts, then sends its cached list under the requested
                // action.
                Assert.Equal(new[] { "alert", "Refresh:7,8" }, await Calls(() => container.Resolve<INewsServices>().GetPosts(0, null, null, FetchAction.Refresh)));
                Assert.Equal(new[] { "alert", "LoadMore:3" }, await Calls(() => container.Resolve<IDemosServices>().GetDemosAsync(null, null, 1, FetchAction.LoadMore)));
                Assert.Equal(new[] { "alert", "Refresh:5" }, await Calls(() => container.Resolve<IContactServices>().GetContactsAsync(null, null, 0, FetchAction.Refresh)));
                Assert.Equal(new[] { "alert", "Refresh:Ring" }, await Calls(() => container.Resolve<ICatalogServices>().GetArticlesAsync(0, null, null, 0, FetchAction.Refresh)));
                Assert.Equal(new[] { "alert" }, await Calls(() => container.Resolve<IDemosServices>().GetAffectationsAsync(null, 30, null, 0, FetchAction.Refresh)));
            }
            finally
            {
                // MessagingCenter subscriptions outlive the test unless removed, so every type
                // subscribed above is dropped here.
                MessagingCenter.Unsubscribe<object, NotConnectedAlertMessage>(this, string.Empty);
                MessagingCenter.Unsubscribe<object, DataReceivedMessage<List<PostDto>>>(this, string.Empty);
                MessagingCenter.Unsubscribe<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty);
                MessagingCenter.Unsubscribe<object, DataReceivedMessage<List<ContactDto>>>(this, string.Empty);
                MessagingCenter.Unsubscribe<object, DataReceivedMessage<List<ArticleDto>>>(this, string.Empty);
            }
        }
    }
}
