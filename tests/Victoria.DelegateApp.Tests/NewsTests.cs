/*
 * Drives the news wall end to end through a PhoneSession. Each test creates its own session, logs
 * a seed user in, opens the news page from the menu and sends text commands to the handset. It
 * then checks the rendered screen text against the backend store and the client cache. The helpers
 * reach into the running app to read the NewsViewModel behind the detail page, and the cached
 * PostsResponse kept under the user id plus "_News". Posts are told apart on screen by their
 * "(#id)" markers, so the ordering checks compare where those markers appear in the screen text.
 */
using System;
using System.IO;
using System.Linq;
using Prism;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class NewsTests
    {
        /// <summary>
        /// Logs in with the default password and opens the news page through the side menu. Returns
        /// the screen after the tap, which is the first page of the feed.
        /// </summary>
        static string OpenNews(PhoneSession session, string user)
        {
            session.LogIn(user);
            return session.Do("menu", "tap Nieuws");
        }

        /// <summary>
        /// Casts MainPage to a MasterDetailPage, its Detail to a NavigationPage, and its current
        /// page's binding context to the view model. These casts throw if another layout is on top,
        /// so call this only while the news page shows.
        /// </summary>
        static NewsViewModel Feed(PhoneSession session) =>
            (NewsViewModel)((NavigationPage)((MasterDetailPage)session.Phone.App.MainPage).Detail).CurrentPage.BindingContext;

        /// <summary>
        /// Blocks on the cache task to read the stored feed synchronously. OfflineTests seeds this
        /// same "_News" key by hand.
        /// </summary>
        static PostsResponse CachedFeed(string userId) =>
            PrismApplicationBase.Current.Container.Resolve<ICacheManager>().GetObjectAsync<PostsResponse>(userId + "_News").Result;

        /// <summary>A 1x1 PNG on the device, for the gallery to hand over.</summary>
        static string Photo(PhoneSession session)
        {
            // The image goes into the session folder, which Dispose deletes. Its full path is what
            // the "photo" command takes.
            var path = Path.Combine(session.Folder, "shot.png");
            Directory.CreateDirectory(session.Folder);
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            return path;
        }

        /// <summary>
        /// Returns the ordinal index of the text on screen, or -1 when it is absent. A missing
        /// marker therefore sorts before every present one in the ordering checks.
        /// </summary>
        static int Position(string screen, string text) => screen.IndexOf(text, StringComparison.Ordinal);

        [Fact]
        public void TheWallShowsPostsNewestFirstPagesSearchesLikesAndComments()
        {
            using var session = new PhoneSession();
            var store = global::Backend.BackendHost.StoreOf(session.Backend);

            var screen = OpenNews(session, "romain");
            // The first page runs newest first, from #26 down to #17. #16 only arrives with the
            // next page.
            Assert.True(Position(screen, "(#26)") < Position(screen, "(#25)") && Position(screen, "(#17)") > 0, screen);
            Assert.Contains("Alice Martin", screen);
            Assert.Contains("Merci pour l'info", screen);
            Assert.DoesNotContain("(#16)", screen);

            // "more" loads the next page, which brings #16.
            Assert.Contains("(#16)", session.Do("more"));
            // A search replaces the list with only the matching posts, so #18 shows and #26 does
            // not.
            screen = session.Do("type Zoeken collier");
            Assert.Contains("(#18)", screen);
            Assert.DoesNotContain("(#26)", screen);
            Assert.Contains("(#26)", session.Do("type Zoeken "));
            // Clearing a search made offline still brings back the whole feed, with #26, without
            // the network.
            session.Do("type Zoeken collier", "offline");
            Assert.Contains("(#26)", session.Do("type Zoeken "));
            session.Do("online");

            // The first like icon belongs to #26. The like is stored under the user id FR1003, and
            // the count under #26 shows 2.
            session.Do("tap icon_like.png");
            Assert.Contains("FR1003", store.PostById(26).Likes);
            Assert.Contains("(#26)\n2\n", session.Screen);

            // Opens the comment box on the first post and types into it. Sending stores the
            // comment and shows it with the author's name and "Nu".
            session.Do("tap icon_comment.png", "type Schrijf een reactie Mooi werk!");
            screen = session.Do("tap icon_send.png");
            Assert.Equal("Mooi werk!", store.PostById(26).Comments.Single().Content);
            Assert.Contains("Romain Fabre\nNu\nMooi werk!", screen);
        }

        [Fact]
        public void APostWithTextAndPhotoIsUploadedPublishedAndPushed()
        {
            using var session = new PhoneSession();
            var store = global::Backend.BackendHost.StoreOf(session.Backend);
            var photo = Photo(session);

            OpenNews(session, "romain");
            // Composes a post with text, an audience, the push toggle and a photo. The "photo"
            // command sets what the gallery hands over before the picture icon asks for it.
            var screen = session.Do("tap icon_add.png", "type Wat wilt u delen? Nieuwe collectie", "type Kies de doelgroep Al mijn groepsleiders",
                "tap Pushmelding versturen", $"photo {photo}", "tap icon_picture.png");
            Assert.Contains("(image from the device)", screen);
            Assert.Contains("(on)", screen);

            // Publishing maps the audience "Al mijn groepsleiders" to target 31 and stores the
            // photo's file name among the backend blobs. A toast then reports the push count, and
            // the new post lands above #26.
            screen = session.Do("tap Publiceren");
            var post = store.Posts.Single(p => p.Content == "Nieuwe collectie");
            Assert.Equal(31, post.TargetId);
            Assert.True(store.Blobs.ContainsKey(Path.GetFileName(post.Medias.Single().Filename)));
            Assert.Contains($"Toast: Melding verzonden naar {post.PushCount} personen", screen);
            Assert.True(Position(screen, "Nieuwe collectie") < Position(screen, "(#26)"), screen);
        }

        [Fact]
        public void APostsPhotosOpenAndBackReturnsToTheFeed()
        {
            using var session = new PhoneSession();
            OpenNews(session, "romain");

            // Tapping the seed photo of the first post opens an image page with its blob URL and
            // hides the feed. "Terug" returns to the feed.
            var screen = session.Do("tap launch.png");
            Assert.Contains("(image http", screen);
            Assert.Contains("/blobs/news/seed/launch.png)", screen);
            Assert.Contains("[Terug]", screen);
            Assert.DoesNotContain("(#26)", screen);

            Assert.Contains("(#26)", session.Do("tap Terug"));
        }

        [Fact]
        public void TheCacheKeepsMergedPagesNewestFirstLeavesSearchesOutAndRefreshKeepsTheFirstPage()
        {
            using var session = new PhoneSession();
            OpenNews(session, "romain");
            // Right after opening, the cache holds exactly the first page of ten posts.
            Assert.Equal(10, CachedFeed("FR1003").Results.Count);

            session.Do("more");
            var cached = CachedFeed("FR1003").Results;
            Assert.Equal(20, cached.Count);
            // After "more", the cache merges both pages into 20 posts, still ordered by
            // LastUpdateDate, newest first.
            Assert.Equal(cached.OrderByDescending(p => p.LastUpdateDate).Select(p => p.Id), cached.Select(p => p.Id));

            session.Do("type Zoeken collier");
            // A search shows 2 posts but leaves the cached 20 untouched.
            Assert.Equal(2, Feed(session).PostItems.Count);
            Assert.Equal(20, CachedFeed("FR1003").Results.Count);

            session.Do("type Zoeken ", "refresh");
            // Clearing the search and refreshing replaces the cache with the first page only: ids
            // 26 down to 17.
            Assert.Equal(Enumerable.Range(17, 10).Reverse(), CachedFeed("FR1003").Results.Select(p => p.Id));
        }

        [Fact]
        public void LoadMorePagesFromTheOldestLoadedDateUntilTheBackendHasNoMore()
        {
            using var session = new PhoneSession();
            OpenNews(session, "romain");
            var feed = Feed(session);
            // LastLoadedPostDate follows the oldest date on screen, and "more" asks for posts
            // older than it.
            Assert.Equal(feed.PostItems.Min(p => p.LastUpdateDate), feed.LastLoadedPostDate);

            var oldest = feed.LastLoadedPostDate;
            session.Do("more");
            // Every item after the first ten is older than the oldest date loaded before.
            Assert.All(feed.PostItems.Skip(10), p => Assert.True(p.LastUpdateDate < oldest));
            Assert.Equal(feed.PostItems.Min(p => p.LastUpdateDate), feed.LastLoadedPostDate);
            Assert.True(feed.CanLoadMore);

            var screen = session.Do("more");
            // The third page brings the total to all 26 posts. CanLoadMore then turns false and
            // the Load More button goes away.
            Assert.Equal(26, feed.PostItems.Count);
            Assert.False(feed.CanLoadMore);
            Assert.DoesNotContain("[Load More]", screen);
        }

        [Fact]
        public void APostTakesOneNewCommentAtATimeAndAnEmptyOneIsNotSent()
        {
            using var session = new PhoneSession();
            var store = global::Backend.BackendHost.StoreOf(session.Backend);
            OpenNews(session, "romain");

            // Tapping the comment icon twice still leaves one draft comment and one input line.
            var screen = session.Do("tap icon_comment.png", "tap icon_comment.png");
            Assert.Single(Feed(session).PostItems[0].Comments);
            Assert.Single(screen.Split('\n'), l => l.StartsWith("Schrijf een reactie:"));

            // Sending empty text stores nothing and keeps the input open.
            screen = session.Do("tap icon_send.png");
            Assert.Empty(store.PostById(26).Comments);
            Assert.Contains("Schrijf een reactie:", screen);

            // The black cross drops the draft from the view model and the screen.
            screen = session.Do("tap icon_cross_black.png");
            Assert.Empty(Feed(session).PostItems[0].Comments);
            Assert.DoesNotContain("Schrijf een reactie:", screen);
        }

        [Fact]
        public void OnesOwnCommentIsEditedCancelledAndDeletedOnlyAfterYes()
        {
            using var session = new PhoneSession();
            // Post 25 carries alice's own comment, which the rest of the test edits and deletes.
            var comments = global::Backend.BackendHost.StoreOf(session.Backend).PostById(25).Comments;
            OpenNews(session, "alice");

            // The three-dot icon on her comment opens a sheet with edit, delete and cancel.
            Assert.Contains("sheet: Wat wilt u doen? | [Reactie bewerken] [Reactie verwijderen] [Annuleren]", session.Do("tap icon_3dots.png"));
            session.Do("tap Reactie bewerken", "type Schrijf een reactie Niet goed");
            // Cancelling an edit with the black cross keeps the old text.
            var screen = session.Do("tap icon_cross_black.png");
            Assert.Contains("Alice Martin\n2 uren\nBien recu", screen);

            session.Do("tap icon_3dots.png", "tap Reactie bewerken", "type Schrijf een reactie Goed ontvangen", "tap icon_send.png");
            Assert.Equal("Goed ontvangen", comments.Single().Content);

            // Delete asks for confirmation. "Nee" keeps the comment, and only "Ja" removes it from
            // the store and the screen.
            Assert.Contains("alert: Verwijderen | Wilt u deze reactie verwijderen?", session.Do("tap icon_3dots.png", "tap Reactie verwijderen"));
            Assert.Contains("Goed ontvangen", session.Do("answer Nee"));
            Assert.Single(comments);
            screen = session.Do("tap icon_3dots.png", "tap Reactie verwijderen", "answer Ja");
            Assert.Empty(comments);
            Assert.DoesNotContain("Goed ontvangen", screen);
        }

        [Fact]
        public void ThePostSheetOffersWhatThePostAllowsDeletesAfterYesAndEditsOnThePostPage()
        {
            using var session = new PhoneSession();
            var store = global::Backend.BackendHost.StoreOf(session.Backend);
            OpenNews(session, "romain");

            // On romain's own post the sheet offers edit and delete. Edit opens the post page with
            // the current content filled in.
            Assert.Contains("sheet: Wat wilt u doen? | [Bericht bewerken] [Bericht verwijderen] [Annuleren]", session.Do("tap icon_3dots.png"));
            var screen = session.Do("tap Bericht bewerken");
            Assert.Contains("=== Bericht bewerken ===", screen);
            Assert.Contains("Wat wilt u delen?: Bravo a toute l'equipe pour ce mois record ! (#26)", screen);
            Assert.Contains("Bravo! (#26)", session.Do("type Wat wilt u delen? Bravo! (#26)", "tap Publiceren"));
            Assert.Equal("Bravo! (#26)", store.PostById(26).Content);

            session.Do("tap icon_3dots.png", "tap Bericht verwijderen");
            // "Nee" leaves #26 on the wall, and "Ja" deletes it from the store and the screen.
            Assert.Contains("(#26)", session.Do("answer Nee"));
            screen = session.Do("tap icon_3dots.png", "tap Bericht verwijderen", "answer Ja");
            Assert.DoesNotContain(store.Posts, p => p.Id == 26);
            Assert.DoesNotContain("(#26)", screen);

            // A post found by the search, older than the feed loaded so far.
            screen = session.Do("type Zoeken (#10)", "tap icon_3dots.png", "tap Bericht verwijderen", "answer Ja");
            // Deleting from the search results removes the post too, even though the feed never
            // loaded it.
            Assert.DoesNotContain(store.Posts, p => p.Id == 10);
            Assert.DoesNotContain("vendredi. (#10)", screen);
        }

        [Fact]
        public void AnEmptyPostIsNotSentARemovedPhotoIsNotUploadedAndACancelledEditKeepsThePhotos()
        {
            using var session = new PhoneSession();
            var store = global::Backend.BackendHost.StoreOf(session.Backend);
            var photo = Photo(session);
            OpenNews(session, "alice");

            // For alice the composer shows neither the push toggle nor the audience picker.
            var screen = session.Do("tap icon_add.png");
            Assert.DoesNotContain("Pushmelding versturen", screen);
            Assert.DoesNotContain("Kies de doelgroep", screen);

            // The picked photo is removed with the red cross and the empty post is published. The
            // page stays on "Nieuw bericht", the store keeps 26 posts and Blobs holds a single
            // entry.
            screen = session.Do($"photo {photo}", "tap icon_picture.png", "tap icon_cross_red.png", "tap Publiceren");
            Assert.Contains("=== Nieuw bericht ===", screen);
            Assert.DoesNotContain("(image from the device)", screen);
            Assert.Equal(26, store.Posts.Count);
            Assert.Single(store.Blobs);

            // Opening #16 for editing, removing its photo and going back without publishing leaves
            // the photo on the post.
            screen = session.Do("back", "type Zoeken (#16)", "tap icon_3dots.png", "tap Bericht bewerken", "tap icon_cross_red.png", "back");
            Assert.Contains("record ! (#16)\n(image http", screen);
        }
    }
}
