/*
 * Drives the phone as Bob through the events list, the agenda, the filter, joining and leaving,
 * and an event's page, over three events Alice hosts at set distances from both members. The
 * constructor builds the data on the backend through Hold, signs out, then signs Bob in on the
 * device, so every test starts on his events list. Titles reads that list's order back from the
 * screen dump, and some tests sign in from the test to read what a tap stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>Jobs A7-A11: browsing, filtering and joining events, and an event's page.</summary>
    public class EventBrowsingTests : OnThePhone
    {
        /// <summary>Alice's events at three places around San Francisco; Bob signs in on the phone, in San Francisco.</summary>
        public EventBrowsingTests()
        {
            // Alice stands where Bob will, so both see the same distances to the three events.
            var alice = FreshBackend.Member("Alice", lon: -122.42, lat: 37.78).Result;
            // Two days ahead at 21.5 hours for 120 minutes gives 9:30pm - 11:30pm, and the
            // 140-character description is what the last test expects to show whole.
            Hold(alice, "Dolores picnic", -122.4269, 37.7596, EventType.Outdoors, 2, attendees: 1, at: 21.5, minutes: 120, description: new string('x', 140));
            // One day ahead at 19 hours for 120 minutes, 7pm - 9pm, so by date it comes before the
            // picnic.
            Hold(alice, "Oakland museum night", -122.2640, 37.7985, EventType.Art, 1, attendees: 5, at: 19, minutes: 120);
            // Well beyond 50 from Bob but within 200, so only the wider filter shows it; its 9
            // attendees put it first by popularity.
            Hold(alice, "Sacramento fair", -121.4944, 38.5816, EventType.Festival, 3, attendees: 9);
            FreshBackend.Member("Bob", lon: -122.42, lat: 37.78, setUp: p => p.eventDistance = 50).Wait();
            // Member leaves Bob signed in on the backend; signing out first lets the device's own
            // sign-in form run.
            KinveyFactory.GetUserService().LogOut();
            Do("type LoginUserName bob@example.com", "type LoginPassword secret", "tap SubmitLogIn");
        }

        /// <summary>
        /// Signs in as the host before each save so the event and its Attendee row are stored under
        /// them, which needs the password every Member gets. When is today plus daysAhead days plus
        /// at hours, so 2 and 21.5 give 21:30 two days ahead; Duration is in minutes.
        /// </summary>
        static void Hold(Person host, string title, double lon, double lat, EventType type, int daysAhead, uint attendees, double at = 0, uint minutes = 0, string description = null)
        {
            Person.LogInAsync(host.Username, "secret").Wait();
            var e = new Event { Title = title, Description = description, Location = new KinveyLocation(new[] { lon, lat }), EventType = type, When = DateTime.Today.AddDays(daysAhead).AddHours(at), Duration = minutes, Attendee_Count = attendees, Website = "https://events.example" };
            e.Save().Wait();
            // Links the host to the event as an attendee; Attendee_Count above is set by hand and
            // does not come from these rows.
            new Attendee { Person = new KinveyReference<Person> { Id = host.Id }, Event = new KinveyReference<Event>(e) }.Save().Wait();
        }

        static string[] Titles(string screen)
        {
            // Keeps only title lines, in screen order, and takes the text after the 33-character
            // prefix event_list_item_title: TextView " up to the next quote, so the picnic's line
            // yields Dolores picnic bare.
            return screen.Split('\n').Where(l => l.Contains("event_list_item_title")).Select(l => l.Substring(l.IndexOf("event_list_item_title: TextView \"") + 33).Split('"')[0]).ToArray();
        }

        [Fact]
        public void A7_EventsWithinTheDistanceComeByDateAndTheOwnAndAttendedAreMarked()
        {
            // Date order puts Oakland, one day ahead, before Dolores, two days ahead; Sacramento
            // lies beyond Bob's 50.
            Assert.Equal(new[] { "Oakland museum night", "Dolores picnic" }, Titles(Screen));
            Assert.Contains("event_list_item_time: TextView \"7pm - 9pm\"", Screen);
            Assert.Contains("event_list_item_time: TextView \"9:30pm - 11:30pm\"", Screen);

            // Drawer item 7 leads to the sign-in form, where Alice signs in to see her own event
            // marked.
            Do("tap left_drawer 7", "type LoginUserName alice@example.com", "type LoginPassword secret", "tap SubmitLogIn");
            Assert.Contains("\"|  Your event\"", Screen);
        }

        [Fact]
        public void A8_TheAgendaListsTheEventsTheMemberAttends()
        {
            // A slow fling on the second row, Dolores picnic, joins it, so the agenda in drawer
            // item 3 lists only that event.
            Do("fling iconsList 1", "tap left_drawer 3");
            Assert.Equal(new[] { "Dolores picnic" }, Titles(Screen));
        }

        [Fact]
        public void A9_TheFilterKeepsTypesAndDistanceAndSortsByPopularity()
        {
            // At 200 all three are in range, and popularity orders them by attendees: 9, 5 and 1.
            Do("menu events_filter_action", "progress DistanceSlider 200", "tap EventPopularityToggle", "tap SaveFilter");
            Assert.Equal(new[] { "Sacramento fair", "Oakland museum night", "Dolores picnic" }, Titles(Screen));

            // Dolores lies under 3 from Bob and Oakland over 8, whether in kilometres or miles, so
            // a distance of 5 keeps only the picnic.
            Do("menu events_filter_action", "progress DistanceSlider 5", "tap EventUpcomingToggle", "tap SaveFilter");
            Assert.Equal(new[] { "Dolores picnic" }, Titles(Screen));

            // The two grid taps leave Art and Festival on and Outdoors off, as the stored filter
            // shows below; by date Oakland (one day ahead) comes before Sacramento (three days).
            Do("menu events_filter_action", "progress DistanceSlider 200", "tap EventTypesGridView 2", "tap EventTypesGridView 13", "tap SaveFilter");
            Assert.Equal(new[] { "Oakland museum night", "Sacramento fair" }, Titles(Screen));
            // A type switched on and left without Save changes nothing.
            Do("menu events_filter_action", "tap EventTypesGridView 11", "back", "tap left_drawer 1");
            // Drawer item 1 reopens the list, which still reads the last saved filter.
            Assert.Equal(new[] { "Oakland museum night", "Sacramento fair" }, Titles(Screen));
            // Signing in from the test reads Bob's filter as the backend stored it, not as the
            // screen shows it.
            var bob = Person.LogInAsync("bob@example.com", "secret").Result;
            Assert.True(bob.eventTypeFilter[EventType.Art] && bob.eventTypeFilter[EventType.Festival] && !bob.eventTypeFilter[EventType.Outdoors]);
            Assert.Equal(200, bob.eventDistance);
        }

        [Fact]
        public void A10_ASlowFlingJoinsAndAnotherLeaves()
        {
            // The join shows the check icon and adds exactly one Attendee row for Bob.
            Do("fling iconsList 1");
            Assert.Contains("event_list_attending_icon: ImageView image=ic_action_accept", Screen);
            Assert.Single(Attendee.All().Result, a => a.Person.Value.FirstName == "Bob");
            Do("fling iconsList 1");
            Assert.DoesNotContain("ic_action_accept", Screen);
            Assert.DoesNotContain(Attendee.All().Result, a => a.Person.Value.FirstName == "Bob");
        }

        [Fact]
        public void A11_TheEventPageJoinsLeavesOpensItsLinksAndWritesToTheHost()
        {
            // Opens Dolores picnic for Bob, who did not create it, so the event's page opens
            // rather than its editor.
            Do("tap iconsList 1");
            Assert.Contains("== EventProfileActivity", Screen);
            // Joining fills the heart and lists Bob, with his age after the comma, among the
            // attendees.
            Do("tap attendingIndicator");
            Assert.Contains("attendingIndicator: ImageView image=Heart\n", Screen);
            Assert.Contains("tvNameAge: TextView \"Bob, ", Screen);
            // Leaving takes effect at once, with no confirmation dialog.
            Do("tap attendingIndicator");
            Assert.Contains("image=HeartEmpty", Screen);
            Assert.DoesNotContain("Bob, ", Screen);
            Assert.DoesNotContain("dialog", Screen);

            // Each link goes to another app: the website as stored, and directions as a geo
            // address with latitude first, though the event stores longitude first.
            Assert.Contains("intent: android.intent.action.VIEW https://events.example", Do("tap websiteTB"));
            Assert.Contains("intent: android.intent.action.VIEW geo:37.7596,-122.4269", Do("tap directions"));
            // The message goes to the host and carries the event it was written from in
            // Event_From.
            Do("tap mailGlyph", "type MessageText See you there", "menu action_messageSend");
            var message = Message.All().Result.Single();
            Assert.Equal("Dolores picnic", message.Event_From.Title);
            // With Bob gone the only attendee left is Alice, whose profile the first row opens.
            Assert.Contains("== ProfileActivity", Do("tap attendingContainer 0"));
        }

        [Fact]
        public void ATapOpensTheEventsPageForAnAttendeeAndItsEditorForItsCreator()
        {
            // For Bob, who did not create the picnic, a tap opens the event page, whose time field
            // is named hours.
            Assert.Contains("hours: TextView \"9:30pm - 11:30pm\"", Do("tap iconsList 1"));
            // A description of exactly 140 characters shows whole, with nothing more to show.
            Assert.Contains("DescriptionTB: TextView \"" + new string('x', 140) + "\"", Screen);
            // An empty showMore text means there is no link to expand the description.
            Assert.Contains("showMore: TextView \"\"", Screen);
            // Signed in as Alice, the creator, the same row opens her editor, whose fields are
            // HoursLabel and EventShowMoreButton.
            Do("back", "tap left_drawer 7", "type LoginUserName alice@example.com", "type LoginPassword secret", "tap SubmitLogIn");
            Assert.Contains("HoursLabel: TextView \"9:30pm - 11:30pm\"", Do("tap iconsList 1"));
            Assert.Contains("EventShowMoreButton: TextView \"\"", Screen);
        }
    }
}
