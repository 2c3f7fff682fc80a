/*
 * Checks how a member creates and edits events on the device. Each test registers Alice through
 * every sign-up step, and most then run CreateEvent for a picnic on 2030-06-10 from 12:00 to 14:00
 * at the venue found by searching dolores. Assertions read both the screen dumps from Do and the
 * event as the backend stores it through Stored, which matches by title, so a renamed event must
 * be looked up under its new title. Failures off the network are checked for their own messages
 * and for storing nothing.
 */
using System;
using System.Linq;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>Jobs A12-A13: creating and editing events, and the rules of their editors.</summary>
    public class EventEditingTests : OnThePhone
    {
        /// <summary>
        /// Registers Alice on the device with every step, location 94102 and a photo included,
        /// before each test.
        /// </summary>
        public EventEditingTests()
        {
            Register("alice@example.com");
        }

        [Fact]
        public void A12_AMemberCreatesAnEventAtAVenueFoundByName()
        {
            CreateEvent("Picnic");
            // The end as picked shows only on a screen passed on the way, so this looks in All,
            // which keeps every screen of the last Do.
            Assert.Contains("EndInput: TextView \"Jun 10, 2030  --   2:00 PM\"", All);
            Assert.Contains("== EditEventActivity", Screen);
            Assert.Contains("EventTitle: TextView \"Picnic\"", Screen);
            Assert.Contains("EventLocation: TextView \"Dolores Park\"", Screen);
            Assert.Contains("NameLabel: TextView \"Alice, ", Screen);

            var picnic = Stored("Picnic");
            // The start is stored as picked, and the 120 minutes are 14:00 less 12:00.
            Assert.Equal(new DateTime(2030, 6, 10, 12, 0, 0), picnic.When);
            Assert.Equal(120u, picnic.Duration);
            // The venue found for dolores sits at the picnic's latitude, 37.7596, to three places.
            Assert.Equal(37.7596, picnic.Location.Latitude, 3);
            // The creator is stored as the event's only attendee.
            Assert.Equal("Alice", picnic.Attendees().Result.Single().Person.Value.FirstName);
        }

        [Fact]
        public void A13_TheCreatorEditsNameTypeCostWebsiteAndPhotos()
        {
            CreateEvent("Picnic");
            // Three rounds through the edit button: the title, then type grid item 11 with a cost
            // range of 5 to 10, then the website.
            Do("tap EditButton", "tap EventTitle", "type eventNameNameInput Picnic in the park", "tap eventNameSave",
                "tap EditButton", "tap EventTypeImage", "tap eventTypeGrid 11", "tap eventTypeCostContainer 2",
                "type costRangeMin 5", "type costRangeMax 10", "tap costRangeSave", "tap eventTypeSave",
                "tap EditButton", "tap EventWebsiteLabel", "type eventGoodiesWebsite picnic.example", "tap eventGoodiesSave");
            Assert.Contains("EventTitle: TextView \"Picnic in the park\"", Screen);
            // Stored looks up the new title, so this finds one event only if the rename was saved.
            var picnic = Stored("Picnic in the park");
            Assert.Equal(EventType.Outdoors, picnic.EventType);
            // A range is stored as min - max, here 5 - 10.
            Assert.Equal("5 - 10", picnic.Cost);
            Assert.Equal("picnic.example", picnic.Website);

            // Adds a photo to the first box; the result command hands the app a 4 by 3 PNG written
            // to the data folder.
            Do("tap PhotoContainer 0", "dialog item 1", "result " + PictureFile(), "tap save");
            Assert.Contains("toast: Event photo changed", Screen);
            Assert.Single(Stored("Picnic in the park").Pictures);
        }

        [Fact]
        public void A13_APhotoIsDeletedFromTheLightbox()
        {
            CreateEvent("Picnic");
            Do("tap PhotoContainer 0", "dialog item 0", "result " + PictureFile(), "tap save");
            // The lightbox finds the photo by its address, which the event has once read again.
            Do("back", "tap left_drawer 3", "tap iconsList 0", "tap PhotoContainer 0");
            Assert.Contains("== LightBoxActivity", Screen);
            // Item 1 of the lightbox menu deletes the photo, leaving only the add-photo box ahead
            // of the delete button.
            Do("tap event_filters 1");
            Assert.Contains("PhotoContainer: LinearLayout\n    (0) ImageView image=addphoto\n  DeleteEventButton", Screen);
            Assert.Empty(Stored("Picnic").Pictures);
        }

        [Fact]
        public void A13_TheCreatorMessagesTheAttendeesAndDeletesTheEvent()
        {
            CreateEvent("Picnic");
            // The editor's message goes out with the event attached as where it came from.
            Do("tap MessageGlyph", "type MessageText Bring a blanket", "menu action_messageSend");
            Assert.Contains("toast: Message sent", Screen);
            var message = Message.All().Result.Single();
            Assert.Equal("Picnic", message.Event_From.Title);

            var id = Stored("Picnic").Id;
            // Confirming the delete archives the event rather than removing it and removes every
            // Attendee row, so it drops out of the agenda.
            Do("tap DeleteEventButton", "dialog positive");
            Assert.True(Event.Read(id).Result.Archived);
            Assert.Empty(Attendee.All().Result);
            Do("tap left_drawer 3");
            Assert.DoesNotContain("Picnic", Screen);
        }

        [Fact]
        public void OffTheNetworkTheEditorOpensAndEachChangeFailsWithItsMessage()
        {
            CreateEvent("Picnic");
            // One photo is saved while online; then the network is cut and the event is opened
            // from the agenda.
            Do("tap PhotoContainer 0", "dialog item 0", "result " + PictureFile(), "tap save", "back", "tap left_drawer 3", "network off", "tap iconsList 0");
            Assert.Contains("== EditEventActivity", Screen);
            // Off the network the editor still opens and shows no progress bar.
            Assert.DoesNotContain("ProgressBar", Screen);

            // A second photo, 5 by 5, in the next box fails with error_message, shows no success
            // toast and leaves no dialog open.
            Do("tap PhotoContainer 1", "dialog item 1", "result " + PictureFile(5, 5), "tap save");
            Assert.Contains("toast: " + Text("error_message"), Screen);
            Assert.DoesNotContain("Event photo changed", Screen);
            Assert.DoesNotContain("dialog", Screen);

            // A failed message shows ConnectivityIssue, not the photo's message, and keeps its
            // text for another try.
            Do("tap MessageGlyph", "type MessageText Bring a blanket", "menu action_messageSend");
            Assert.Contains("toast: " + Text("ConnectivityIssue"), Screen);
            Assert.Contains("MessageText: EditText \"Bring a blanket\"", Screen);

            // Deleting the first photo from the lightbox fails with GeneralError and stays on the
            // lightbox.
            Do("back", "tap PhotoContainer 0", "tap event_filters 1");
            Assert.Contains("toast: " + Text("GeneralError"), Screen);
            Assert.Contains("== LightBoxActivity", Screen);
            // Once back online the backend holds one photo and no message, so none of the failed
            // changes was stored.
            Do("network on");
            Assert.Single(Stored("Picnic").Pictures);
            Assert.Empty(Message.All().Result);
        }

        [Fact]
        public void ANewEventNeedsANameAStartAheadBeforeItsEndAndAVenueThatIsFound()
        {
            // Continuing with a blank name is refused with event_blank.
            Do("tap left_drawer 1", "menu event_create_action", "tap continue_button");
            Assert.Contains("toast: " + Text("event_blank"), Screen);

            // A start in 2001 lies in the past; the end is also picked through the EventStartDate
            // picker, as in CreateEvent.
            Do("type event_name Picnic", "type event_description Snacks", "tap continue_button",
                "tap StartLayout", "date EventStartDate 2001-01-01", "tap SaveDateTimeButton", "tap NoEndLayout", "tap ContinueButton");
            Assert.Contains("toast: " + Text("DateTimeNotifErrorModal"), Screen);
            // A start of 2030-01-02 with an end of 2030-01-01 is refused with the same message as
            // a past start.
            Do("tap StartLayout", "date EventStartDate 2030-01-02", "tap SaveDateTimeButton",
                "tap NoEndLayout", "tap EndLayout", "date EventStartDate 2030-01-01", "tap SaveDateTimeButton", "tap ContinueButton");
            Assert.Contains("toast: " + Text("DateTimeNotifErrorModal"), Screen);

            // An end of 2030-01-03 lets the dates through, and a search for nowhere finds no
            // venue.
            Do("tap EndLayout", "date EventStartDate 2030-01-03", "tap SaveDateTimeButton", "tap ContinueButton",
                "type new_event_where_search nowhere", "done new_event_where_search");
            Assert.Contains("toast: " + Text("empty_venue_message"), Screen);
            // Going on with no venue chosen gives LocationIsBlank, a different message from the
            // empty search.
            Do("tap new_event_where_next_button");
            Assert.Contains("toast: " + Text("LocationIsBlank"), Screen);
        }

        [Fact]
        public void TheCostIsFreeAFlatRateOrARange()
        {
            CreateEvent("Picnic");
            // Cost box 0 is stored as the word Free.
            Do("tap EditButton", "tap EventTypeImage", "tap eventTypeCostContainer 0", "tap eventTypeSave");
            Assert.Equal("Free", Stored("Picnic").Cost);
            // Box 1 takes a flat rate, stored as the bare number.
            Do("tap EditButton", "tap EventTypeImage", "tap eventTypeCostContainer 1", "type priceRangeFlateRateInput 7", "tap priceRangeFlateRateSave", "tap eventTypeSave");
            Assert.Equal("7", Stored("Picnic").Cost);
        }
    }
}
