/*
 * Tests start-up, sign-in, sign-out, registration and drawer navigation on the phone. They read
 * the screen text and the credentials kept by the Android keychain service. Member creates a
 * backend account and ends the backend session so the app starts signed out. Credentials returns
 * the kept pair, whose first element is empty when none is kept. Restart commands check what a new
 * app start keeps.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>Jobs A1-A6: start, sign in and out, registration, navigation.</summary>
    public class StartAndAccountTests : OnThePhone
    {
        /// <summary>
        /// Logging out after creation leaves the app on the sign-in page, so sign-in goes through
        /// its screens.
        /// </summary>
        void Member(string name)
        {
            FreshBackend.Member(name).Wait();
            KinveyFactory.GetUserService().LogOut();
        }

        static string[] Credentials()
        {
            // Index 0 holds the user name and index 1 the password.
            return Caldalor.Droid.KeychainService.GetCredentials(Android.App.Application.Context);
        }

        [Fact]
        public void A1_TheAppStartsOnTheSignInPageWhenSignedOut()
        {
            // The sign-in page is hosted inside DrawerMenuActivity.
            Assert.Contains("== DrawerMenuActivity", Screen);
            Assert.Contains("SubmitLogIn: Button", Screen);
            Assert.Contains("RegisterBtn: Button", Screen);
        }

        [Fact]
        public void A2_AWrongPasswordIsRefusedAndTheRightOneOpensEvents()
        {
            Member("Alice");
            Do("type LoginUserName alice@example.com", "type LoginPassword wrong", "tap SubmitLogIn");
            Assert.Contains("toast: Sign in failed", Screen);
            // A refused sign-in keeps no user name.
            Assert.Equal(string.Empty, Credentials()[0]);

            Do("type LoginPassword secret", "tap SubmitLogIn");
            Assert.Contains("title: \"Events\"", Screen);
            Assert.Equal(new[] { "alice@example.com", "secret" }, Credentials());
        }

        [Fact]
        public void A3_ReopeningTheAppSignsInWithTheKeptCredentials()
        {
            Member("Alice");
            // The address is typed in mixed case and still signs in. After the restart, the app
            // state's Person being Alice shows the kept credentials were used.
            Do("type LoginUserName Alice@Example.com", "type LoginPassword secret", "tap SubmitLogIn", "restart");
            Assert.Contains("title: \"Events\"", Screen);
            Assert.Equal("Alice", ((Caldalor.Droid.ApplicationState)Android.App.Application.Context).Person.FirstName);
        }

        [Fact]
        public void A4_SigningOutForgetsTheCredentials()
        {
            Member("Alice");
            // Drawer row 7 signs out; A6's list of positions skips it.
            Do("type LoginUserName alice@example.com", "type LoginPassword secret", "tap SubmitLogIn", "tap left_drawer 7");
            Assert.Contains("SubmitLogIn: Button", Screen);
            Assert.Equal(string.Empty, Credentials()[0]);
            // Still signed out after a restart, since nothing was kept.
            Do("restart");
            Assert.Contains("SubmitLogIn: Button", Screen);
        }

        [Fact]
        public async Task A5_ANewMemberRegistersThroughEveryStep()
        {
            // An account left at the name step is deleted by the e-mail step's Back button, so the address is free again.
            Do("tap RegisterBtn", "dialog positive", "dialog positive", "type email alice@example.com", "type password secret",
                "type password_conf secret", "tap continue_button", "back", "tap back_button");
            // The checks below read the values this registration enters: name, birthday, ZIP,
            // identity and wish.
            Register("alice@example.com");
            Assert.Contains("title: \"Events\"", Screen);

            var alice = await Person.LogInAsync("alice@example.com", "secret");
            Assert.Equal("Alice", alice.FirstName);
            Assert.Equal(new DateTime(1995, 5, 20), alice.Birthday);
            Assert.Equal("94102", alice.Zip);
            // Compared to two decimal places.
            Assert.Equal(37.78, alice.Location.Latitude, 2);
            Assert.Equal(new[] { SexualPreference.Bisexual }, alice.SexualPreferenceQuery);
            Assert.Equal(new[] { lookingForOpt.Dating }, alice.LookingForQuery);
            // Registration leaves a default picture on the record.
            Assert.NotNull(alice.GetDefaultPic(false));
        }

        [Fact]
        public void A6_EveryDrawerRowAndMenuItemOpensItsPage()
        {
            Register("alice@example.com");
            var rows = new[] { "People", "Events", "Profile", "Agenda", "Messages", "Settings", "Safe Community", "Favorites" };
            // Position 7 is skipped because that row signs out.
            var positions = new[] { 0, 1, 2, 3, 4, 5, 6, 8 };
            for (int i = 0; i < rows.Length; i++)
                Assert.Contains("title: \"" + rows[i] + "\"", Do("tap left_drawer " + positions[i]));
            // The returned text is also stored in Screen.
            Assert.Contains("SettingListText", Screen = Do("tap left_drawer 5"));
            Assert.Contains("== AccountSettingsActivity", Do("tap list 0"));
            Assert.Contains("== SafeCommunityActivity", Do("back", "tap left_drawer 6", "tap list 0"));

            Do("back", "tap left_drawer 1");
            Assert.Contains("== FilterEventsActivity", Do("menu events_filter_action"));
            Assert.Contains("event_name: EditText", Do("back", "menu event_create_action"));
            Assert.Contains("title: \"Agenda\"", Do("back", "tap left_drawer 1", "menu event_agenda_action"));
            Assert.Contains("title: \"People\"", Do("menu people_toggle"));
            Assert.Contains("== FilterPeopleActivity", Do("menu people_filter_action"));
            Assert.Contains("title: \"Favorites\"", Do("back", "menu people_favorite_action"));
        }

        [Fact]
        public async Task A6_TheMessagesRowCountsTheUnreadMessages()
        {
            var bob = await FreshBackend.Member("Bob");
            var alice = await FreshBackend.Member("Alice");
            // Bob is signed in so the message is saved as his. The logout after it lets Alice sign
            // in through the app.
            await SignIn(bob);
            await new Message { From = new KinveyReference<Person> { Id = bob.Id }, To = new KinveyReference<Person> { Id = alice.Id }, Body = "hi" }.Save();
            KinveyFactory.GetUserService().LogOut();

            Do("type LoginUserName alice@example.com", "type LoginPassword secret", "tap SubmitLogIn");
            // The drawer's Messages label carries the unread count, here 1.
            Assert.Contains("\"Messages (1)\"", Screen);
        }

        [Fact]
        public void RegistrationRefusesMismatchedPasswordsABadAddressAndAnEmptyPassword()
        {
            // Two dialogs are confirmed before the e-mail step.
            Do("tap RegisterBtn", "dialog positive", "dialog positive");
            Do("type email alice@example.com", "type password secret", "type password_conf other", "tap continue_button");
            Assert.Contains("toast: " + Text("asserts_match"), Screen);
            // The confirmation is made to match again, so only the address is wrong this time.
            Do("type email not-an-address", "type password_conf secret", "tap continue_button");
            Assert.Contains("toast: " + Text("valid_email"), Screen);
            // Both password fields are emptied, which gives the blank-password toast.
            Do("type email alice@example.com", "type password", "type password_conf", "tap continue_button");
            Assert.Contains("toast: " + Text("password_blank"), Screen);
            // After the refusals the app stays on the e-mail step.
            Assert.Contains("== RegisterEmailActivity", Screen);
        }
    }
}
