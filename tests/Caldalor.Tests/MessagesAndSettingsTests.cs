/*
 * Covers messages, push, location updates, settings and the safety pages with Alice on the phone.
 * The constructor registers Bob and Alice on the backend and gives Alice an uploaded 5 by 5
 * picture. It saves one message from Bob to her while signed in as him, signs out, and has Alice
 * sign in on the device. Tests check the screen, then sign in from the test to read what the
 * backend kept, which changes the process's signed-in user.
 */
using System;
using System.IO;
using System.Linq;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>Jobs A21-A26: messages, push, location updates, settings and safety.</summary>
    public class MessagesAndSettingsTests : OnThePhone
    {
        /// <summary>
        /// Kept so tests can use the members' ids and sign them in again.
        /// </summary>
        Person alice, bob;

        /// <summary>Bob has written to Alice; Alice signs in on the phone.</summary>
        public MessagesAndSettingsTests()
        {
            // Bob's picture points at a file id that nothing here uploads.
            bob = FreshBackend.Member("Bob", setUp: p => p.Picture = new KinveyFileReference { Id = "gone" }).Result;
            alice = FreshBackend.Member("Alice", setUp: p => p.Zip = "94102").Result;
            // Uploaded after registration and saved with Update, which runs as Alice because
            // Member left her signed in.
            alice.Picture = Uploaded(5, 5);
            alice.Update().Wait();
            // The message is saved by its sender, so Bob signs in first.
            SignIn(bob).Wait();
            new Message { From = new KinveyReference<Person> { Id = bob.Id }, To = new KinveyReference<Person> { Id = alice.Id }, Body = "Hi Alice" }.Save().Wait();
            // Signing out lets the device start at its sign-in form.
            KinveyFactory.GetUserService().LogOut();
            SignInOnThePhone("alice@example.com");
        }

        void SignInOnThePhone(string user)
        {
            Do("type LoginUserName " + user, "type LoginPassword secret", "tap SubmitLogIn");
        }

        static string[] Rows(string screen)
        {
            // Each line naming ActualMessage is one row of the message list.
            return screen.Split('\n').Where(l => l.Contains("ActualMessage")).ToArray();
        }

        [Fact]
        public void A21_TheConversationIsReadRepliedToAndDeletedForOneSideOnly()
        {
            // The drawer's Messages item counts unread messages, here Bob's one.
            Assert.Contains("\"Messages (1)\"", Screen);
            Do("tap left_drawer 4");
            // The single row carries the not-seen icon.
            Assert.Contains("MessageNotSeenIcon", Rows(Screen).Single());

            Do("tap messages_list_view 0");
            Assert.Contains("== MessageThreadActivity", Screen);
            Assert.Contains("Message: TextView \"Hi Alice\"", Screen);
            Assert.DoesNotContain("dialog", Screen);
            Do("tap reply_button", "type MessageText Hi Bob", "menu action_messageSend");
            Assert.Contains("Message: TextView \"Hi Bob\"", Screen);
            // Alice's reply shows her uploaded 5 by 5 picture.
            Assert.Contains("ProfilePic: ImageView image=picture 5x5", Screen);
            Do("back", "tap left_drawer 1");
            // With the thread read, the label loses its count and the backend's unread count for
            // Alice is 0.
            Assert.Contains("text_item_name: TextView \"Messages\"", Screen);
            Assert.Equal(0, Person.LogInAsync("alice@example.com", "secret").Result.GetUnreadMessages().Result);

            // Opening the thread again marks only what Alice received: her reply stays unread for Bob.
            Do("tap left_drawer 4", "tap messages_list_view 0", "back");
            // Each message has exactly one reader, its receiver.
            Assert.All(Message.All().Result, m => Assert.Single(m.KinveyAccessControl.ReadUsers));
            // A delete off the network fails with error_message; the next round deletes the thread
            // on Alice's side.
            Do("tap left_drawer 4", "network off", "fling messages_list_view 0", "tap DeleteMessageButton");
            Assert.Contains("toast: " + Text("error_message"), Screen);
            Do("network on", "tap left_drawer 4", "fling messages_list_view 0", "tap DeleteMessageButton", "tap left_drawer 1", "tap left_drawer 4");
            Assert.Empty(Rows(Screen));
            // Bob still has the thread, with Alice's reply as its last message and his one unread
            // message.
            bob = Person.LogInAsync("bob@example.com", "secret").Result;
            Assert.Equal("Hi Bob", bob.ShowThreads().Result.Single().Body);
            Assert.Equal(1, bob.GetUnreadMessages().Result);
        }

        [Fact]
        public void A21_AMessageFromAnEventOpensTheEvent()
        {
            SignIn(bob).Wait();
            var party = new Event { Title = "Party", Location = new KinveyLocation(new[] { -122.42, 37.78 }) };
            party.Save().Wait();
            // Event_From attaches the party, which gives the thread a View event button.
            new Message { From = new KinveyReference<Person> { Id = bob.Id }, To = new KinveyReference<Person> { Id = alice.Id }, Body = "Come", Event_From = party }.Save().Wait();
            // The backend stand-in has one signed-in user for the process: the phone's member again.
            SignIn(alice).Wait();

            Do("tap left_drawer 4", "tap messages_list_view 0");
            Assert.Contains("Button \"View event\"", Screen);
            // The button's line starts with its index in brackets: a line starting (2) gives 2,
            // which is then tapped in thread_container.
            var line = Screen.Split('\n').First(l => l.Contains("\"View event\""));
            Do("tap thread_container " + line.Trim().Substring(1, line.Trim().IndexOf(')') - 1));
            Assert.Contains("eventTitle: TextView \"Party\"", Screen);
        }

        [Fact]
        public void A22_AnEmptyMessageIsRefusedAndAFailedOneKeptForAnotherTry()
        {
            // Sending an empty reply keeps the compose page open and stores nothing, so there is
            // still one message.
            Do("tap left_drawer 4", "tap messages_list_view 0", "tap reply_button", "menu action_messageSend");
            Assert.Contains("== ComposeMessageActivity", Screen);
            Assert.Single(Message.All().Result);

            // Off the network the send fails and the text stays, so the same send succeeds once
            // the network is back.
            Do("type MessageText Hi Bob", "network off", "menu action_messageSend");
            Assert.Contains("toast: " + Text("ConnectivityIssue"), Screen);
            Assert.Contains("MessageText: EditText \"Hi Bob\"", Screen);
            Do("network on", "menu action_messageSend");
            Assert.Contains("toast: Message sent", Screen);
            Assert.Equal(2, Message.All().Result.Count());
        }

        [Fact]
        public void A23_ThePhoneIsRegisteredForPushAndAPushOpensMessages()
        {
            // The push registration is found by Alice's id in the backend's push device file.
            Assert.Contains(alice.Id, File.ReadAllText(Path.Combine(DataFolder, "_push_devices.json")));
            Do("tap left_drawer 1", "push msg=Hello", "notification 0");
            Assert.Contains("title: \"Messages\"", Screen);
            // The member leaves the app with the back key, then the push arrives.
            for (int i = 0; i < 10 && !Screen.Contains("(no activity)"); i++)
                Do("back");
            // The loop stops at the first (no activity) screen or after ten backs; this push then
            // arrives with the app closed, and its notification opens Messages.
            Do("push msg=New message from Bob");
            Assert.Contains("notification 0: New message from Bob", Screen);
            Do("notification 0");
            Assert.Contains("title: \"Messages\"", Screen);
        }

        [Fact]
        public void A24_AFixFromTheGpsIsSavedAsTheMembersLocation()
        {
            // A fix is given as latitude then longitude and saved as Alice's location.
            Do("location 40.7128 -74.006");
            Assert.Equal(40.7128, Person.LogInAsync("alice@example.com", "secret").Result.Location.Latitude, 4);

            // A fix off the network is not saved, and the app goes on to the next one.
            Do("network off", "location 41 -74", "network on", "location 42 -74");
            // The fix at 41, taken off the network, was dropped, and the one at 42 was saved.
            Assert.Equal(42, Person.LogInAsync("alice@example.com", "secret").Result.Location.Latitude, 4);
        }

        [Fact]
        public void A25_AccountLocationAndSupportSettingsAreSaved()
        {
            // Drawer item 5 opens the settings; in account settings, hiding the age is saved with
            // savebtn.
            Do("tap left_drawer 5", "tap list 0", "check ageswitch", "tap savebtn");
            // A password reset off the network fails with ConnectivityIssue and leaves no dialog.
            Do("tap list 0", "network off", "tap resetbutton");
            Assert.Contains("toast: " + Text("ConnectivityIssue"), Screen);
            Assert.DoesNotContain("dialog", Screen);
            // Online, the reset goes to Alice's address and is recorded in the backend's reset
            // file.
            Do("network on", "tap resetbutton");
            Assert.Contains("toast: " + Text("ResetSentTo") + " alice@example.com", Screen);
            Assert.Contains("alice@example.com", File.ReadAllText(Path.Combine(DataFolder, "_password_resets.json")));
            // In location settings, uselocation turns off the GPS use that Member turned on, and
            // postal code 10007 is saved with its place.
            Do("back", "tap list 1", "tap uselocation", "type postalinput 10007", "tap locsavebtn");
            // In support, contacting the developer hands off a SEND intent.
            Do("tap list 2", "tap contactdeveloper");
            Assert.Contains("intent: android.intent.action.SEND", Screen);

            var me = Person.LogInAsync("alice@example.com", "secret").Result;
            Assert.True(me.HideAge);
            Assert.False(me.useLocation);
            Assert.Equal("10007", me.Zip);
            // Zip 10007 is placed at a latitude of 40.7128, to three places.
            Assert.Equal(40.7128, me.ZipGeoLocation.Latitude, 3);
            Do("back", "tap list 0");
            // Reopening account settings shows the saved switch checked.
            Assert.Contains("ageswitch: Switch [x]", Screen);
        }

        [Fact]
        public void A26_TheSafetyPagesShowTheirTexts()
        {
            // Drawer item 6 lists three safety pages, each opened in turn from the list.
            Do("tap left_drawer 6", "tap list 0");
            Assert.Contains("== SafeCommunityActivity", Screen);
            Assert.Contains("about_text: TextView \"", Screen);
            Assert.Contains("SafetyMessage: TextView \"", Do("back", "tap list 1"));
            Assert.Contains("Be careful", Do("back", "tap list 2"));
        }
    }
}
