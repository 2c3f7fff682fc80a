using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>The rules of the backend stand-in that the models rest on.</summary>
    public class BackendRulesTests : FreshBackend
    {
        /// <summary>
        /// One number sets both the place and the time, so distance order and time order agree. Lon
        /// 0.1 puts the event about 11.1 km east of the origin on the equator, with When at 0.1
        /// days (2.4 hours) after the start of 2030-01-01. Lon 5 puts it about 556 km away.
        /// </summary>
        static Event At(string title, double lon, EventType type = EventType.Art)
        {
            return new Event { Title = title, Location = new KinveyLocation(new[] { lon, 0.0 }), EventType = type, When = new DateTime(2030, 1, 1).AddDays(lon) };
        }

        [Fact]
        public async Task QueryOperatorsAndJoinsAreEvaluatedOnTheStoredRecords()
        {
            // "away", at lon 5, is the only event outside the 40 km radius used below. "near" and
            // "away" keep the default type Art.
            foreach (var e in new[] { At("far", 0.3, EventType.Dining), At("near", 0.1), At("middle", 0.2, EventType.Rally), At("away", 5) })
                await e.Save();
            var query = new KinveyQuery<Event>();
            // The titles are sorted, so the asserts below do not depend on the order in which
            // records are stored.
            Func<KinveyConstraints<Event>, Task<string[]>> titles = async c => (await Event.All(c)).Select(e => e.Title).OrderBy(t => t).ToArray();

            // Is.In normalizes enums to doubles, so the Dining and Rally values match the stored
            // fields by number.
            Assert.Equal(new[] { "far", "middle" }, await titles(query.Constrain(e => e.EventType, Is.In(new[] { EventType.Dining, EventType.Rally }))));
            Assert.Equal(new[] { "away", "near" }, await titles(query.Constrain(e => e.Title, Is.NotIn(new[] { "far", "middle" }))));
            Assert.Equal(new[] { "away", "far", "middle" }, await titles(query.Constrain(e => e.Title, Is.NotEqualTo("near"))));
            // GreaterThan is strict and LessThanOrEqualTo is not. "near", at exactly day 0.1,
            // drops out, while "far", at day 0.3, stays in. "away", at day 5, fails the upper
            // bound. Normalize leaves DateTime values as they are, so Comparer.Default compares
            // them directly.
            Assert.Equal(new[] { "far", "middle" }, await titles(ConstraintJoins.And(new[] {
                query.Constrain(e => e.When, Is.GreaterThan(new DateTime(2030, 1, 1).AddDays(0.1))),
                query.Constrain(e => e.When, Is.LessThanOrEqualTo(new DateTime(2030, 1, 1).AddDays(0.3))) })));
            Assert.Equal(new[] { "away", "near" }, await titles(ConstraintJoins.Or(new[] {
                query.Constrain(e => e.Title, "near"), query.Constrain(e => e.Title, "away") })));

            // Within 40 km of the origin, nearest first, then paged.
            var near = query.Constrain(e => e.Location, Is.Near(new KinveyLocation(new[] { 0.0, 0.0 }), 40));
            // No sort here, because the order is what is being tested. Distances from the origin
            // are about 11.1, 22.2 and 33.4 km. "away", at about 556 km, fails the 40 km test.
            Assert.Equal(new[] { "near", "middle", "far" }, (await Event.All(near)).Select(e => e.Title));
            // After nearest-first ordering, Skip 1 drops "near" and Limit 1 keeps only the second
            // nearest.
            Assert.Equal(new[] { "middle" }, (await Event.All(near, new KinveyModifiers<Event> { Skip = 1, Limit = 1 })).Select(e => e.Title));
        }

        [Fact]
        public async Task ReferencesAndFilesAreResolvedOnRead()
        {
            var alice = await Member("Alice");
            // Upload stores the bytes under a new id and returns that id. The test later reads the
            // same bytes back through the download URL.
            var picture = await KinveyFactory.GetFileService().Upload("png", KinveyFileAccess.PUBLIC, new byte[] { 137, 80, 78, 71 });
            var party = new Event { Title = "Party" };
            party.Pictures = new System.Collections.Generic.List<KinveyFileReference> { new KinveyFileReference { Id = picture } };
            await party.Save();
            await new Attendee { Person = new KinveyReference<Person>(alice), Event = new KinveyReference<Event>(party) }.Save();
            await new Attendee { Person = new KinveyReference<Person> { Id = "gone" }, Event = new KinveyReference<Event>(party) }.Save();

            // Store appends new records, so reading the attendees back keeps their save order,
            // which indexes 0 and 1 rely on.
            var attendees = (await Attendee.All()).ToList();
            Assert.Equal("Alice", attendees[0].Person.Value.FirstName);
            Assert.Null(attendees[1].Person.Value);
            var url = attendees[0].Event.Value.Pictures.Single().DownloadUrl;
            // The download URL is expected to point at a loopback server, and fetching it must
            // return exactly the uploaded bytes.
            Assert.StartsWith("http://127.0.0.1:", url);
            using (var http = new HttpClient())
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, await http.GetByteArrayAsync(url));
        }

        [Fact]
        public async Task SignInAndSignUpRefuseWhatTheBackendRefuses()
        {
            var alice = await Member("Alice");
            // No account exists under this name, so the sign-in is expected to be refused.
            await Assert.ThrowsAsync<KinveyServiceException>(() => Person.LogInAsync("nobody@example.com", "secret"));
            // A second registration under a username that is already taken must be refused.
            await Assert.ThrowsAsync<KinveyServiceException>(() => new Person { Username = alice.Username, Password = "x" }.Register());
            // The right password, "secret", signs Alice in, and the signed-in account becomes the
            // current user checked on the next line.
            Assert.Equal("Alice", (await Person.LogInAsync(alice.Username, "secret")).FirstName);
            Assert.Equal(alice.Id, KinveyFactory.GetUserService().CurrentUser.Id);
        }
    }
}
