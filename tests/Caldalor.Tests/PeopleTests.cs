/*
 * Tests the people grid, its filter page, favorites and another member's profile page. The
 * constructor seeds four members with ages and coordinates around Alice. It gives Bob pictures,
 * one with a missing file, ends the backend session, and signs Alice in through the phone screens
 * onto drawer row 0. Names pulls the name-and-age labels from the grid in screen order, so
 * assertions check both who is listed and in what order. Tests change filters, favorites and
 * blocks with Do, then compare the grid again or read records back from the backend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>Jobs A14-A17: people, their filter, favorites and other members' profiles.</summary>
    public class PeopleTests : OnThePhone
    {
        /// <summary>Four members around Alice, who signs in on the phone in San Francisco.</summary>
        public PeopleTests()
        {
            // Bob is about a mile from Alice. Carol, at 37.80 and -122.26, is about 9 miles away.
            // Dan, at 38.58 and -121.49, is about 75 miles away. The default distance keeps Bob
            // and Carol and leaves Dan out until A15 sets 100.
            FreshBackend.Member("Bob", age: 25, lon: -122.41, lat: 37.77, setUp: p =>
            {
                // Bob's identity, wish, status and hobby are what A15's filter and A17's profile
                // page check.
                p.SexualPreferenceQuery = new[] { SexualPreference.Queer };
                p.SexualPreference[SexualPreference.Queer] = true;
                p.LookingForQuery = new[] { lookingForOpt.Dating };
                p.RelationshipStatus = RelationshipStatus.Poly;
                p.Profile[ProfileQuestionType.Hobbies] = "chess";
            }).Wait();
            var bob = Person.LogInAsync("bob@example.com", "secret").Result;
            // Bob is the only member given pictures, so PhotosOnly leaves only him. A17's lightbox
            // shows the 4x3 and 5x5.
            bob.Picture = Uploaded(4, 3);
            bob.ProfilePictures[1] = Uploaded(5, 5);
            // A picture whose file is gone from the backend.
            bob.ProfilePictures[2] = new KinveyFileReference { Id = "gone" };
            bob.Update().Wait();
            // Carol's identity query differs from Bob's, which lets the identity filter in A15
            // tell them apart.
            FreshBackend.Member("Carol", age: 45, lon: -122.26, lat: 37.80, setUp: p => p.SexualPreferenceQuery = new[] { SexualPreference.Lesbian }).Wait();
            // With HideAge set, Dan's grid label is just "Dan", with no age.
            FreshBackend.Member("Dan", age: 30, lon: -121.49, lat: 38.58, setUp: p => p.HideAge = true).Wait();
            FreshBackend.Member("Alice", age: 30, lon: -122.42, lat: 37.78, setUp: p =>
            {
                // As registration leaves them: every choice of the filters listed, none switched on.
                p.peopleByNearest = true;
                // Each enum value gets an explicit false entry, so the filters list every choice
                // with none selected.
                foreach (SexualPreference identity in Enum.GetValues(typeof(SexualPreference)))
                    p.SexualPreferenceFilter[identity] = false;
                foreach (lookingForOpt choice in Enum.GetValues(typeof(lookingForOpt)))
                    p.LookingForFilter[choice] = false;
            }).Wait();
            // Ends the backend session left by seeding, so Alice's sign-in happens through the
            // app's screens.
            KinveyFactory.GetUserService().LogOut();
            Do("type LoginUserName alice@example.com", "type LoginPassword secret", "tap SubmitLogIn", "tap left_drawer 0");
        }

        static string[] Names(string screen)
        {
            // 31 is the length of the prefix surfer_grid_nameage: TextView plus a space and the
            // opening quote, so the label runs from there to the next quote. A matching line
            // without that exact prefix makes IndexOf return -1, and the cut then starts at
            // position 30.
            return screen.Split('\n').Where(l => l.Contains("surfer_grid_nameage")).Select(l => l.Substring(l.IndexOf("surfer_grid_nameage: TextView \"") + 31).Split('"')[0]).ToArray();
        }

        [Fact]
        public void A14_PeopleComeNearestFirstOrNewestFirstWithTheirMarks()
        {
            Assert.Equal(new[] { "Bob, 25", "Carol, 45" }, Names(Screen));
            // Only Bob's grid line is checked for the online mark.
            Assert.Contains("if_online_glyph: ImageView", Screen.Split('\n').First(l => l.Contains("Bob, 25")));

            // Newest first puts Carol, created after Bob, ahead of him.
            Do("menu people_filter_action", "tap NewestToggle", "tap SaveFilters");
            Assert.Equal(new[] { "Carol, 45", "Bob, 25" }, Names(Screen));
        }

        [Fact]
        public void A15_EachFilterSettingChangesTheList()
        {
            Do("menu people_filter_action", "tap PhotosOnly", "tap SaveFilters");
            Assert.Equal(new[] { "Bob, 25" }, Names(Screen));
            // AllUsers lifts the photo limit and 100 miles takes in Dan, listed last as the
            // farthest.
            Do("menu people_filter_action", "tap AllUsers", "progress DistanceSlider 100", "tap SaveFilters");
            Assert.Equal(new[] { "Bob, 25", "Carol, 45", "Dan" }, Names(Screen));
            // Only Carol's 45 falls within 40 to 60.
            Do("menu people_filter_action", "range AgeSlider 40 60", "tap SaveFilters");
            Assert.Equal(new[] { "Carol, 45" }, Names(Screen));
            // The age range is widened first so that only the identity choice decides the result.
            Do("menu people_filter_action", "range AgeSlider 18 60", "tap IdentifyButton", "dialog item 0", "dialog positive", "tap SaveFilters");
            Assert.Equal(new[] { "Carol, 45" }, Names(Screen));
            Do("menu people_filter_action", "tap IdentifyButton", "dialog item 5", "dialog positive",
                "tap LookingForButton", "dialog item 1", "dialog positive", "tap SaveFilters");
            Assert.Equal(new[] { "Bob, 25" }, Names(Screen));
        }

        [Fact]
        public void ACancelledFilterDialogChangesNothingAndAFailedLoadIsTold()
        {
            // Back leaves the filter page without SaveFilters, so reopening the grid shows the
            // unchanged list.
            Do("menu people_filter_action", "tap IdentifyButton", "dialog item 0", "dialog negative",
                "tap LookingForButton", "dialog item 2", "dialog negative", "back", "tap left_drawer 0");
            Assert.Equal(new[] { "Bob, 25", "Carol, 45" }, Names(Screen));

            Do("network off", "tap left_drawer 0");
            Assert.Contains("toast: " + Text("ConnectionFail"), Screen);
            // A failed load leaves no dialog on screen; only the toast tells of it.
            Assert.DoesNotContain("dialog", Screen);
        }

        [Fact]
        public void A16_AFavoriteIsAddedFromTheProfileAndRemovedAgain()
        {
            // Grid cell 0 is Bob, the nearest member.
            Do("tap gridview 0", "menu profile_actions_favorite");
            Assert.Contains("Unfavorite (profile_actions_unfavorite)", Screen);
            // Drawer row 8 is Favorites.
            Do("back", "tap left_drawer 8");
            Assert.Equal(new[] { "Bob, 25" }, Names(Screen));
            Do("tap people_grid_view 0", "menu profile_actions_unfavorite", "back", "tap left_drawer 8");
            Assert.Empty(Names(Screen));
            // Unfavoriting keeps the Favorite record and marks it archived, so exactly one record
            // remains.
            Assert.True(Favorite.All().Result.Single().Archived);
        }

        [Fact]
        public void A17_AProfileShowsTheMemberAndIsMessagedBlockedAndFlagged()
        {
            Do("tap gridview 0");
            Assert.Contains("profile_info_Name: TextView \"Bob, 25\"", Screen);
            Assert.Contains("profile_answer_Identity: TextView \"queer\"", Screen);
            Assert.Contains("profile_answer_RelationshipStatus: TextView \"poly\"", Screen);
            Assert.Contains("chess", Screen);

            // Do returns the screen, so each lightbox step is checked from its own result. The
            // second fling returns to 4x3 after 5x5, so the picture whose file is gone takes no
            // place in the cycle.
            Assert.Contains("imgSwitcherLightbox: ImageSwitcher image=picture 4x3", Do("tap profile_picture"));
            Assert.Contains("imgSwitcherLightbox: ImageSwitcher image=picture 5x5", Do("fling imgSwitcherLightbox"));
            Assert.Contains("imgSwitcherLightbox: ImageSwitcher image=picture 4x3", Do("fling imgSwitcherLightbox"));

            Do("back", "menu profile_actions_message", "type MessageText Hello Bob", "menu action_messageSend");
            Assert.Equal("Hello Bob", Message.All().Result.Single().Body);

            Do("menu profile_flag", "type flag_reason spam", "dialog positive");
            var report = AbuseReport.All().Result.Single();
            Assert.Equal("spam", report.Reason);
            // The report's Target reference resolves to Bob's record.
            Assert.Equal("Bob", report.Target.Value.FirstName);

            // After blocking, the reopened grid no longer lists Bob.
            Do("menu profile_block", "back", "tap left_drawer 0");
            Assert.Equal(new[] { "Carol, 45" }, Names(Screen));
        }
    }
}
