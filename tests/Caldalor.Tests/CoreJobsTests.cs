using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>One test for each job of the model library (L1-L8).</summary>
    public class CoreJobsTests : FreshBackend
    {
        [Fact]
        public async Task L1_RecordsAreSavedReadUpdatedCountedAndDestroyed()
        {
            var picnic = new Event { Title = "Picnic", Duration = 60 };
            var id = await picnic.Save();
            // Save returns the new id and also sets it on the object, so a later Update and
            // Destroy can address the same record.
            Assert.Equal(id, picnic.Id);
            await new Event { Title = "Concert" }.Save();
            await new Event { Title = "Lecture" }.Save();

            picnic.Title = "Picnic in the park";
            // Update keeps an existing id, so it replaces the Picnic record instead of adding a
            // fourth.
            Assert.Equal(id, await picnic.Update());
            Assert.Equal("Picnic in the park", (await Event.Read(id)).Title);

            var query = new KinveyQuery<Event>();
            var concert = query.Constrain(e => e.Title, "Concert");
            Assert.Equal(3, (await Event.All()).Count());
            Assert.Equal("Concert", (await Event.All(concert)).Single().Title);
            // With three events, Skip 1 leaves two. Limit 1 on the next line leaves one.
            Assert.Equal(2, (await Event.All(new KinveyModifiers<Event> { Skip = 1 })).Count());
            Assert.Single(await Event.All(new KinveyQuery<Event>(), new KinveyModifiers<Event> { Limit = 1 }));
            Assert.Equal(3, await Event.Count());
            Assert.Equal(1, await Event.Count(concert));

            // Destroy with a query returns how many records were removed: one Concert. Destroying
            // Picnic also returns 1, which leaves only Lecture.
            Assert.Equal(1, await Event.Destroy(concert));
            Assert.Equal(1, await picnic.Destroy());
            Assert.Equal("Lecture", (await Event.All()).Single().Title);
            // The record is gone, so Read throws EntityNotFound instead of returning null.
            await Assert.ThrowsAsync<KinveyServiceException>(() => Event.Read(id));
        }

        [Fact]
        public void L2_InitGivesTheBasicTokenAndSetsTheEnvironment()
        {
            var token = Core.Caldalor.Init("key", "secret");
            // The token is the Base64 form of "key:secret", the AppKey:AppSecret pair of HTTP
            // Basic authentication.
            Assert.Equal("key:secret", Encoding.ASCII.GetString(Convert.FromBase64String(token)));
            Assert.Equal("key", KinveySettings.Get().AppKey);
            Assert.Equal(token, KinveySettings.Get().AppAuthToken);

            // Production is expected to be the current environment, so both Init calls give the
            // same token.
            Assert.Equal(Core.Caldalor.Production.Init(), Core.Caldalor.Current.Init());
            Assert.Equal("YOUR_PRODUCTION_APP_KEY", KinveySettings.Get().AppKey);
            Core.Caldalor.Development.Init();
            Assert.Equal("YOUR_DEVELOPMENT_APP_KEY", KinveySettings.Get().AppKey);
        }

        [Fact]
        public void L3_DescriptionIsTheDisplayNameOrTheMemberName()
        {
            Assert.Equal("Music", EventType.PerformingArts.Description());
            Assert.Equal("Art", EventType.Art.Description());
            // "18+" must come from a display name, because no member name can be "18+".
            Assert.Equal("18+", Restrictions.Eighteen.Description());
        }

        [Fact]
        public async Task L4_AttendeesLeaveOutArchivedOnesAndDurationSplitsIntoHoursAndMinutes()
        {
            var alice = await Member("Alice");
            var bob = await Member("Bob");
            var party = new Event { Title = "Party", Duration = 135 };
            await party.Save();
            await new Attendee { Person = new KinveyReference<Person>(alice), Event = new KinveyReference<Event>(party) }.Save();
            var gone = new Attendee { Person = new KinveyReference<Person>(bob), Event = new KinveyReference<Event>(party) };
            // Bob's attendee is archived before it is saved, so it is stored already archived.
            gone.Archive();
            await gone.Save();
            await new Attendee { Person = new KinveyReference<Person>(await Member("Cy")), Event = new KinveyReference<Event>(party) }.Save();

            // Limit 2 still returns Alice and Cy, so the archived record must be left out by the
            // query before paging. If it were filtered out after paging, Alice and the archived
            // Bob would fill the page and only Alice would come back.
            var attendees = await party.Attendees(new KinveyModifiers<Attendee> { Limit = 2 });
            Assert.Equal(new[] { "Alice", "Cy" }, attendees.Select(a => a.Person.Value.FirstName));

            // 135 minutes split into 135 / 60 = 2 hours and 135 % 60 = 15 minutes.
            Assert.Equal(2, party.DurationFormatted[0]);
            Assert.Equal(15, party.DurationFormatted[1]);
            // An event with no Duration gives no split at all, rather than zeros.
            Assert.Null(new Event().DurationFormatted);
        }

        [Fact]
        public void L5_AnswersReadEmptyWhenMissing()
        {
            var profile = new Profile { { ProfileQuestionType.Hobbies, "chess" } };
            Assert.Equal("chess", profile.GetValueOrDefault(ProfileQuestionType.Hobbies));
            // A missing answer reads as an empty string, not null and not an exception.
            Assert.Equal(string.Empty, profile.GetValueOrDefault(ProfileQuestionType.MyLife));
            Assert.Equal(string.Empty, new WhenYouSeeMe().GetValueOrDefault(WhenYouSeeMeType.BuyMe));
        }

        [Fact]
        public async Task L6_UsersSignInAndAreListed()
        {
            await Member("Alice");
            await Member("Bob");

            // The username is the member's email address, so the sign-in uses it.
            var user = await User.Login("bob@example.com", "secret");
            Assert.Equal("bob@example.com", user.Email);
            await Assert.ThrowsAsync<KinveyServiceException>(() => User.Login("bob@example.com", "wrong"));
            // The usernames are sorted because the test does not rely on the order in which users
            // are listed.
            Assert.Equal(new[] { "alice@example.com", "bob@example.com" }, (await User.All()).Select(u => u.Username).OrderBy(n => n));
        }

        [Fact]
        public async Task L7_OnlyTheSenderAndTheRecipientReadAMessage()
        {
            var alice = await Member("Alice");
            var bob = await Member("Bob");
            var carol = await Member("Carol");
            await SignIn(alice);
            var message = new Message { From = new KinveyReference<Person>(alice), To = new KinveyReference<Person>(bob), Body = "hi" };
            await message.Save();

            // The sender, who is signed in, can read her own message.
            Assert.Single(await Message.All());
            await SignIn(bob);
            // The recipient can also read the message, and its From reference comes back resolved
            // to Alice.
            Assert.Equal("Alice", (await Message.All()).Single().From.Value.FirstName);
            await SignIn(carol);
            // Carol is neither sender nor recipient. A list gives her nothing, and Read by id
            // throws just as it would for a missing record, because the stub throws the same
            // EntityNotFound for unreadable records.
            Assert.Empty(await Message.All());
            await Assert.ThrowsAsync<KinveyServiceException>(() => Message.Read(message.Id));

            var block = new Block();
            block.Archive();
            Assert.True(block.Archived);
        }

        [Fact]
        public async Task L8_AMemberRegistersSignsInAndSeesTheirOwnThings()
        {
            // Bob lives about 11 km east of the origin, near the party saved at the origin below.
            var bob = await Member("Bob", lon: 0.1);
            var alice = await Member("Alice", age: 25);
            alice.LogOut();
            await Assert.ThrowsAsync<KinveyServiceException>(() => Person.LogInAsync("alice@example.com", "wrong"));
            alice = await SignIn(alice);
            // The age of 25 given at sign-up comes back after Alice signs in again.
            Assert.Equal("Alice, 25", alice.GetNameAgeString());

            var party = new Event { Title = "Party", Location = new KinveyLocation(new[] { 0.0, 0.0 }) };
            await party.Save();
            await new Attendee { Person = new KinveyReference<Person>(alice), Event = new KinveyReference<Event>(party) }.Save();
            await new Favorite { From = new KinveyReference<Person>(alice), To = new KinveyReference<Person>(bob) }.Save();
            await new Message { From = new KinveyReference<Person>(alice), To = new KinveyReference<Person>(bob), Body = "hi" }.Save();
            // Bob must be signed in for his reply to be saved, so the user is switched. Alice then
            // signs in again so the checks below run as her.
            await SignIn(bob);
            await new Message { From = new KinveyReference<Person>(bob), To = new KinveyReference<Person>(alice), Body = "hello" }.Save();
            alice = await SignIn(alice);

            Assert.Equal("Party", (await alice.Events()).Single().Title);
            Assert.Equal("Bob", (await alice.Favorites()).Single().To.Value.FirstName);
            // Only Bob's "hello" counts as unread for Alice. Her own message to Bob does not.
            Assert.Equal(1, await alice.GetUnreadMessages());
            Assert.Equal("hello", (await alice.ShowThreads()).Single().Body);
            Assert.Equal("Bob", (await Person.All(await alice.GetPeopleConstraints())).Single().FirstName);
            Assert.Equal("Party", (await Event.All(alice.GetEventConstraints())).Single().Title);

            var picture = await KinveyFactory.GetFileService().Upload("png", KinveyFileAccess.PUBLIC, new byte[] { 1 });
            alice.Picture = new KinveyFileReference { Id = picture };
            alice.ProfilePictures[2] = new KinveyFileReference { Id = picture };
            await alice.Update();
            // Alice signs in again so that her record, with both file references, is read back
            // from the backend, where their download URLs are filled in.
            alice = await SignIn(alice);
            Assert.EndsWith("/files/" + picture, alice.GetDefaultPic(true));
            // Two valid pictures are expected after the profile picture and slot 2 are set.
            Assert.Equal(2, alice.GetValidPicList().Count);
        }
    }
}
