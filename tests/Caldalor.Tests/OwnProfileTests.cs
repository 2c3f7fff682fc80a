/*
 * Drives the phone app's own-profile page through text commands and checks both the rendered
 * screen text and the member record read back from the backend. Each test begins registered and on
 * drawer row 2. Edits are typed, tapped and dragged with Do, then confirmed by signing in again
 * through Me and reading Person fields. Current reads which child of a TextSwitcher is showing.
 * Commands named restart check that values outlive a new app start.
 */
using System;
using System.Linq;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

namespace Caldalor.Tests
{
    /// <summary>Jobs A18-A20: one's own profile and pictures.</summary>
    public class OwnProfileTests : OnThePhone
    {
        /// <summary>
        /// xUnit builds a new instance for each Fact, so every test starts freshly registered as
        /// this address with drawer row 2 open.
        /// </summary>
        public OwnProfileTests()
        {
            Register("alice@example.com");
            Do("tap left_drawer 2");
        }

        /// <summary>
        /// Blocks on the sign-in task with Result and asks again on every call, so each assertion
        /// sees what the preceding Do commands stored.
        /// </summary>
        static Person Me()
        {
            return Person.LogInAsync("alice@example.com", "secret").Result;
        }

        static string Current(string screen, string switcher)
        {
            var lines = screen.Split('\n').ToList();
            // Finds the first line holding "<switcher>: TextSwitcher", takes the line after it,
            // trims it and keeps the text before its first colon, which is the id of the view
            // being shown. If no line matches, FindIndex gives -1, the +1 makes it 0, and the
            // first screen line's prefix comes back instead.
            return lines[lines.FindIndex(l => l.Contains(switcher + ": TextSwitcher")) + 1].Trim().Split(':')[0];
        }

        [Fact]
        public void A18_TheMemberEditsAnswersAndChoicesAndTheyStayAfterARestart()
        {
            Do("tap BtnEdit");
            // The answer field's id is read afresh before each typing because the switcher's
            // visible child changes after NextTweetButton. That is how "Building boats" lands in
            // MyLife and "Sailing" in InTenYears.
            Do("type " + Current(Screen, "TweetAnswer") + " Building boats", "tap NextTweetButton");
            Do("type " + Current(Screen, "TweetAnswer") + " Sailing", "type WhenIGoTo coffee", "tap BtnEdit");
            // The checks below expect Bisexual still set alongside Queer after choosing item 5, so
            // the identity dialog adds to what registration chose. Relationship item 3 is checked
            // as Complicated.
            Do("tap BtnEdit", "tap Identity", "dialog item 5", "dialog positive",
                "tap RelationshipStatus", "dialog item 3", "dialog positive", "tap BtnEdit");
            Do("tap BtnLocation", "check HideLocation", "type ZIP 94110", "dialog positive");
            // The name dialog is confirmed first, then its fields are filled. The date is typed as
            // year-month-day and read back as 15 January 1990.
            Do("tap BtnEdit", "tap Name", "dialog positive", "type edit_name_name Alicia", "date edit_name_birthday 1990-01-15", "tap edit_name_save_button", "tap BtnEdit");

            var me = Me();
            Assert.Equal("Building boats", me.Profile[ProfileQuestionType.MyLife]);
            Assert.Equal("Sailing", me.Profile[ProfileQuestionType.InTenYears]);
            Assert.Equal("coffee", me.WhenYouSeeMe[WhenYouSeeMeType.BuyMe]);
            Assert.True(me.SexualPreference[SexualPreference.Bisexual] && me.SexualPreference[SexualPreference.Queer]);
            Assert.Contains(SexualPreference.Queer, me.SexualPreferenceQuery);
            Assert.Equal(RelationshipStatus.Complicated, me.RelationshipStatus);
            Assert.True(me.HideLoc);
            Assert.Equal("94110", me.Zip);
            Assert.Equal("Alicia", me.FirstName);
            Assert.Equal(new DateTime(1990, 1, 15), me.Birthday);

            // A cancelled dialog changes nothing, even when edit mode is left and the profile saved.
            Do("tap BtnEdit", "tap Identity", "dialog item 0", "dialog negative", "tap LookingFor", "dialog item 3", "dialog negative", "tap BtnEdit");
            // The record is read again after the cancelled dialogs, so the checks cover what was
            // saved when edit mode closed.
            me = Me();
            Assert.False(me.SexualPreference[SexualPreference.Lesbian]);
            Assert.False(me.LookingFor[lookingForOpt.hookups]);

            // After a restart the profile page is opened again before the rendered text is
            // checked.
            Do("restart", "tap left_drawer 2");
            // Only the prefix up to the comma is matched, so the rest of the name line is left
            // unchecked.
            Assert.Contains("Name: TextView \"Alicia, ", Screen);
            Assert.Contains("\"Building boats\"", Screen);
            Assert.Contains("WhenIGoTo: EditText \"coffee\"", Screen);
            Assert.Contains("RelationshipStatus: TextView \"it's complicated\"", Screen);
        }

        [Fact]
        public void A19_PicturesAreAddedSwappedClearedAndSaved()
        {
            // Pictures are added at slots 1 and 2, yet after the save and reopen below they show
            // at slots 0 and 1: stored pictures move toward the front.
            Do("tap BtnPicture", "tap profile_pic_1", "dialog item 0", "result " + PictureFile(6, 6), "tap save");
            Do("tap profile_pic_2", "dialog item 1", "result " + PictureFile(7, 7), "tap save");
            // Before the save, the new 7x7 still shows in the slot where it was picked.
            Assert.Contains("profile_pic_2: ImageView image=picture 7x7", Screen);
            Do("tap save", "tap BtnPicture");
            Assert.Contains("profile_pic_0: ImageView image=picture 6x6", Screen);
            Assert.Contains("profile_pic_1: ImageView image=picture 7x7", Screen);

            // Dragging slot 0 onto slot 1 swaps the two pictures.
            Do("drag profile_pic_0 profile_pic_1");
            Assert.Contains("profile_pic_0: ImageView image=picture 7x7", Screen);
            Assert.Contains("profile_pic_1: ImageView image=picture 6x6", Screen);
            // Dialog item 2 clears slot 1, now holding the 6x6. The main ProfilePicture then shows
            // the 7x7 left in slot 0.
            Do("tap profile_pic_1", "dialog item 2", "tap save");
            Assert.Contains("ProfilePicture: ImageView image=picture 7x7", Screen);

            // A new picture dragged onto an empty slot leaves the placeholder behind.
            Do("tap BtnPicture", "tap profile_pic_1", "dialog item 1", "result " + PictureFile(8, 8), "tap save", "drag profile_pic_1 profile_pic_2");
            Assert.Contains("profile_pic_1: ImageView image=system_default_avatar", Screen);
            Assert.Contains("profile_pic_2: ImageView image=picture 8x8", Screen);

            var me = Me();
            Assert.NotNull(me.Picture);
            Assert.Single(me.GetValidPicList());
        }

        [Fact]
        public void ClearingOneOfFourPicturesMovesTheLaterOnesForward()
        {
            var me = Me();
            // Four sizes that differ from each other let each picture be told apart by its size in
            // the screen text. Update is awaited before the restart so the app loads this record.
            me.ProfilePictures = new[] { Uploaded(4, 3), Uploaded(5, 5), Uploaded(6, 6), Uploaded(7, 7) };
            me.Update().Wait();
            // Clears slot 1, which holds the 5x5.
            Do("restart", "tap left_drawer 2", "tap BtnPicture", "tap profile_pic_1", "dialog item 2", "tap save");
            // The null mask [false, false, false, true] shows the later pictures moved up one
            // slot: 4x3, 6x6, 7x7, then an empty slot.
            Assert.Equal(new[] { false, false, false, true }, Me().ProfilePictures.Select(p => p == null).ToArray());

            // Select is lazy, so these Do commands run only when Assert.Equal below enumerates
            // seen, in order. The single lightbox line is taken from each returned screen.
            var seen = new[] { "tap ProfilePicture", "fling imgSwitcherLightbox", "fling imgSwitcherLightbox", "fling imgSwitcherLightbox" }
                .Select(c => Do(c).Split('\n').Single(l => l.Contains("imgSwitcherLightbox")).Trim());
            // The last three characters are the size, which works because every size here is one
            // digit by one digit. The sequence shows each fling stepping back with wrap-around:
            // from 4x3 to the last picture 7x7, then 6x6, then 4x3 again.
            Assert.Equal(new[] { "4x3", "7x7", "6x6", "4x3" }, seen.Select(l => l.Substring(l.Length - 3)));
        }

        [Fact]
        public void A20_TheLightboxShowsTheMembersOwnPictures()
        {
            Do("restart", "tap left_drawer 2", "tap ProfilePicture");
            Assert.Contains("== ProfileLightboxActivity", Screen);
            Assert.Contains("imgSwitcherLightbox: ImageSwitcher image=picture 4x3", Screen);

            // With the picture's file gone from the backend there is nothing to show, and that is told.
            foreach (var file in System.IO.Directory.GetFiles(System.IO.Path.Combine(DataFolder, "files")))
                System.IO.File.Delete(file);
            // Back and a second tap make the lightbox load the picture again after its files were
            // deleted.
            Do("back", "tap ProfilePicture");
            // The expected toast text is looked up by its resource name rather than written out.
            Assert.Contains("toast: " + Text("image_error"), Screen);
            Assert.DoesNotContain("== ProfileLightboxActivity", Screen);
        }
    }
}
