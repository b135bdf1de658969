/*
 * Exercises the contacts list and detail through a phone session. It covers search by text, the
 * call, phone, mail and map actions, whose results show up as prefixed lines in the screen text,
 * and grouping under last-name initials across paged loads and after a refresh. The last test also
 * builds a PersonActionsControl directly and asks its commands' CanExecute without any session.
 */
using Victoria.DelegateApp.Portable.Controls;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class ContactsTests
    {
        [Fact]
        public void AUserFindsAContactCallsMailsAndMapsItThenAddsOne()
        {
            using var session = new PhoneSession();
            session.LogIn("alice");

            var screen = session.Do("menu", "tap Contacten", "type Zoeken moreau");
            Assert.Contains("Moreau Tom", screen);
            Assert.DoesNotContain("Andre Paul", screen);

            session.Do("tap Moreau Tom");
            Assert.Contains("> Dial: 0631931511", session.Do("tap icon_call.png"));
            Assert.Contains("> Dial: 0142857966", session.Do("tap icon_phone.png"));
            Assert.Contains("> Mail to: tom.moreau1@mail.example", session.Do("tap icon_email.png"));
            // Only the integer parts of the coordinates are fixed, 50 and 3, followed by the
            // contact's name in brackets, so the stored decimals do not matter.
            Assert.Matches(@"> Map: 50\.\d+, 3\.\d+ \(Moreau Tom\)", session.Do("tap icon_map.png"));

            // Adding from the list opens an empty contact form, so neither the list title nor the
            // contact opened before may appear.
            screen = session.Do("back", "tap icon_add.png");
            Assert.DoesNotContain("Contacten", screen);
            Assert.DoesNotContain("Moreau", screen);
            Assert.Contains("Kaart", screen);
        }

        [Fact]
        public void ContactsAreGroupedByLastNameInitialOrQuestionMarkOverEveryPageAlsoAfterARefresh()
        {
            using var session = new PhoneSession();
            session.LogIn("alice");

            var screen = session.Do("menu", "tap Contacten");
            // Each group header is a line of its own with the names under it. The question-mark
            // group holds an entry whose name line starts with a space.
            Assert.Contains("\nA\nAndre Arthur\n", screen);
            Assert.Contains("[Load More]", screen);

            screen = session.Do("more");
            Assert.Contains("\nB\nBernard Lucas\n", screen);
            Assert.Contains("\n?\n Emma\n", screen);
            Assert.DoesNotContain("[Load More]", screen);

            // After refresh resets the list, loading the second page again must still put that
            // entry under the question-mark group.
            Assert.Contains("\n?\n Emma\n", session.Do("refresh", "more"));
        }

        [Fact]
        public void NumberAndMailActionsNeedAValueAndAnUnknownAddressOpensNoMap()
        {
            using var session = new PhoneSession();
            session.LogIn("alice");

            var screen = session.Do("menu", "tap Contacten", "type Zoeken blanc", "tap Blanc Odile");
            Assert.Contains("=== Blanc Odile ===", screen);
            // This contact has no mobile and no mail, so those rows are hidden and tapping call
            // produces only the nothing-shows line. The map tap produces no map line.
            Assert.DoesNotContain("Gsm", screen);
            Assert.DoesNotContain("E-mail", screen);
            Assert.Contains("! nothing shows", session.Do("tap icon_call.png"));
            Assert.DoesNotContain("> Map", session.Do("tap icon_map.png"));

            var actions = new PersonActionsControl();
            // A whitespace-only number and a null address both make CanExecute false, while real
            // values make it true.
            Assert.False(actions.CallCommand.CanExecute(" "));
            Assert.False(actions.EmailCommand.CanExecute(null));
            Assert.True(actions.CallCommand.CanExecute("0631931511"));
            Assert.True(actions.EmailCommand.CanExecute("tom.moreau1@mail.example"));
        }
    }
}
