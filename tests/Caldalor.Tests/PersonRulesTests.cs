/*
 * Backend-level tests with no phone screens. Members are created through FreshBackend's Member.
 * Query constraints are built from a Person's settings and run through Person.All and Event.All,
 * and message threads and unread counts are checked. People and Events return names or titles in
 * query order, so the assertions also check ordering. Settings are changed on the in-memory me
 * object between queries, and no Update is called for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>The rules of Person's searches, threads and Message's one-sided delete.</summary>
    public class PersonRulesTests : FreshBackend
    {
        /// <summary>
        /// GetPeopleConstraints is awaited, while GetEventConstraints on the next helper is not.
        /// </summary>
        static async Task<string[]> People(Person me)
        {
            return (await Person.All(await me.GetPeopleConstraints())).Select(p => p.FirstName).ToArray();
        }

        static async Task<string[]> Events(Person me)
        {
            return (await Event.All(me.GetEventConstraints())).Select(e => e.Title).ToArray();
        }

        static async Task Picture(Person p)
        {
            // A one-byte public file is enough: PhotosOnly checks only that a picture reference
            // exists.
            p.Picture = new KinveyFileReference { Id = await KinveyFactory.GetFileService().Upload("png", KinveyFileAccess.PUBLIC, new byte[] { 1 }) };
            await p.Update();
        }

        [Fact]
        public async Task PeopleConstraintsApplyEverySetting()
        {
            // 0.1 degree of longitude at the equator is about 6.9 miles.
            var far = await Member("Far", age: 30, lon: 1.0);
            // At the equator Young, at 0.2, is about 13.8 miles away, Old about 6.9, Blocked about
            // 3.5 and Far about 69. The default distance lies between Young and Far.
            var young = await Member("Young", age: 20, lon: 0.2);
            var old = await Member("Old", age: 50, lon: 0.1,
                setUp: p => { p.SexualPreferenceQuery = new[] { SexualPreference.Queer }; p.LookingForQuery = new[] { lookingForOpt.Dating }; });
            var blocked = await Member("Blocked", age: 30, lon: 0.05);
            var me = await Member("Me", age: 30);
            await Picture(young);
            // The Block record from me keeps Blocked out of every result below, even though
            // Blocked is the nearest.
            await new Block { From = new KinveyReference<Person>(me), Target = new KinveyReference<Person>(blocked) }.Save();

            // Nearest first: Old at about 6.9 miles, then Young at about 13.8. Far is beyond the
            // default distance, and me is not listed.
            Assert.Equal(new[] { "Old", "Young" }, await People(me));

            me.PhotosOnly = true;
            Assert.Equal(new[] { "Young" }, await People(me));
            me.PhotosOnly = false;

            me.agePrefLow = 40;
            Assert.Equal(new[] { "Old" }, await People(me));
            // Setting the range to 18 to 20 still keeps Young, who is 20, so the upper bound is
            // inclusive.
            me.agePrefLow = 18;
            me.agePrefHigh = 20;
            Assert.Equal(new[] { "Young" }, await People(me));
            me.agePrefHigh = 60;

            // Only Old's Queer query matches the single true entry. The false Lesbian entry
            // selects nobody.
            me.SexualPreferenceFilter = new Dictionary<SexualPreference, bool> { { SexualPreference.Queer, true }, { SexualPreference.Lesbian, false } };
            Assert.Equal(new[] { "Old" }, await People(me));
            me.SexualPreferenceFilter.Clear();
            // Nobody, since Old asked only for Dating and the others set no wish.
            me.LookingForFilter = new Dictionary<lookingForOpt, bool> { { lookingForOpt.hookups, true } };
            Assert.Empty(await People(me));
            me.LookingForFilter.Clear();

            // At 100 miles Far, at about 69, joins the list in third place.
            me.peopleDistance = 100;
            Assert.Equal(new[] { "Old", "Young", "Far" }, await People(me));

            // With useLocation off, the distance counts from the postal code's point.
            me.peopleDistance = 10;
            me.useLocation = false;
            // The first number of the array is the longitude, as in the events below. From 1.05,
            // Far at 1.0 is about 3.5 miles away and Old about 66, so only Far fits in 10.
            me.ZipGeoLocation = new KinveyLocation(new[] { 1.05, 0.0 });
            Assert.Equal(new[] { "Far" }, await People(me));
        }

        [Fact]
        public async Task EventConstraintsApplyTypesDistanceAndArchive()
        {
            var me = await Member("Me");
            me.eventDistance = 20;
            // Dinner and Rally each sit about 6.9 miles from the origin, Far about 69, and all
            // three are within 200 miles.
            await new Event { Title = "Dinner", EventType = EventType.Dining, Location = new KinveyLocation(new[] { 0.1, 0.0 }) }.Save();
            await new Event { Title = "Rally", EventType = EventType.Rally, Location = new KinveyLocation(new[] { 0.0, 0.1 }) }.Save();
            await new Event { Title = "Far", EventType = EventType.Dining, Location = new KinveyLocation(new[] { 1.0, 0.0 }) }.Save();
            var archived = new Event { Title = "Old", EventType = EventType.Dining, Location = new KinveyLocation(new[] { 0.0, 0.0 }) };
            // Archived before its first save, so it is stored archived and never appears, though
            // it sits at the origin.
            archived.Archive();
            await archived.Save();

            me.eventTypeFilter[EventType.Dining] = false;
            // With Dining false and no true entry, types do not narrow the list. OrderBy makes the
            // check independent of the order of the two equally distant events.
            Assert.Equal(new[] { "Dinner", "Rally" }, (await Events(me)).OrderBy(t => t));
            me.eventTypeFilter[EventType.Dining] = true;
            // A true entry restricts the list to that type, so Rally drops out.
            Assert.Equal(new[] { "Dinner" }, await Events(me));
            me.eventDistance = 200;
            Assert.Equal(new[] { "Dinner", "Far" }, await Events(me));
        }

        [Fact]
        public async Task ThreadsAndUnreadCountFollowSeenAndDeletedMessages()
        {
            var alice = await Member("Alice");
            var carol = await Member("Carol");
            var bob = await Member("Bob");
            // Builds references from Id alone.
            var to = new Func<Person, KinveyReference<Person>>(p => new KinveyReference<Person> { Id = p.Id });
            var first = new Message { From = to(bob), To = to(alice), Body = "first", When = DateTime.Now.AddMinutes(-3) };
            await first.Save();
            await new Message { From = to(bob), To = to(alice), Body = "second", When = DateTime.Now.AddMinutes(-2) }.Save();
            await new Message { From = to(bob), To = to(carol), Body = "to carol", When = DateTime.Now.AddMinutes(-1) }.Save();
            await SignIn(carol);
            await new Message { From = to(carol), To = to(bob), Body = "from carol" }.Save();
            bob = await SignIn(bob);

            // One entry per conversation, its latest message. Bob's "to carol" gives way to
            // Carol's reply.
            Assert.Equal(new[] { "from carol", "second" }, (await bob.ShowThreads()).Select(m => m.Body));
            // Only "from carol" is addressed to Bob; the messages he sent are not counted.
            Assert.Equal(1, await bob.GetUnreadMessages());

            alice = await SignIn(alice);
            Assert.Equal(2, await alice.GetUnreadMessages());
            // The message is read back before Seen is set so the update starts from the stored
            // record.
            first = await Message.Read(first.Id);
            first.Seen = true;
            await first.Update();
            Assert.Equal(1, await alice.GetUnreadMessages());
            // The conversation with Bob, newest first.
            Assert.Equal(new[] { "second", "first" }, (await Message.FetchMyMessages(bob.Id)).Select(m => m.Body));

            // Alice deletes the newest for herself: the conversation leaves her list, Bob keeps it.
            var second = (await Message.FetchMyMessages(bob.Id)).First();
            // Alice deletes as the recipient, so only the recipient flag is set.
            await second.Delete(alice.Id);
            Assert.True(second.DeletedByRecipient);
            Assert.False(second.DeletedBySender);
            // The deleted "second" was Alice's last unseen message, so her count drops to zero.
            Assert.Equal(0, await alice.GetUnreadMessages());
            Assert.Empty(await alice.ShowThreads());
            bob = await SignIn(bob);
            // Signed in as Bob, both messages are still listed.
            Assert.Equal(new[] { "second", "first" }, (await Message.FetchMyMessages(alice.Id)).Select(m => m.Body));
        }
    }
}
