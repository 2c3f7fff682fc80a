/*
 * Edits the signed-in person's event filters (upcoming versus popularity order, a distance in km,
 * and an on/off flag per event type) in working copies, and writes them to ApplicationState.Person
 * only when Save is pressed after a change. OnCreate loads the copies from Person and wires the
 * toggles, slider and event-type grid to update them and raise FiltersChanged. SetControls then
 * puts Person's values into the controls and attaches the Save handler. Save pushes the copies
 * into Person, awaits Person.Update and finishes with extras asking the caller to reload; without
 * a change it navigates up to the manifest parent.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.OS;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V4.App;
using Caldalor.Core;

namespace Caldalor.Droid
{
    [Activity(
	    Label = "Filter Settings",
	    Theme = "@style/Transparent.Modal",
	    Icon = "@drawable/icon",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
    public class FilterEventsActivity : Activity
    {
        /// <summary>
        /// Unselected glyphs by grid position; the order has to match ApplicationState.EventTypes,
        /// since EventTypeClicked uses one position for this array, TypeGlyphsOn and EventTypes
        /// alike. Both arrays hold 15 entries.
        /// </summary>
        private readonly int[] TypeGlyphsOff = new[] { Resource.Drawable.gy_nightlife, Resource.Drawable.gy_music, Resource.Drawable.gy_art,
            Resource.Drawable.gy_dining, Resource.Drawable.gy_educational, Resource.Drawable.gy_literary, Resource.Drawable.gy_volunteer, Resource.Drawable.gy_networking,
            Resource.Drawable.gy_family, Resource.Drawable.gy_rally, Resource.Drawable.gy_athletics, Resource.Drawable.gy_outdoors, Resource.Drawable.gy_petfriendly,
            Resource.Drawable.gy_festival, Resource.Drawable.gy_other };

        private readonly int[] TypeGlyphsOn = new[] { Resource.Drawable.gn_nightlife, Resource.Drawable.gn_music, Resource.Drawable.gn_art,
            Resource.Drawable.gn_dining, Resource.Drawable.gn_educational, Resource.Drawable.gn_literary, Resource.Drawable.gn_volunteer, Resource.Drawable.gn_networking,
            Resource.Drawable.gn_family, Resource.Drawable.gn_rally, Resource.Drawable.gn_athletics, Resource.Drawable.gn_outdoors, Resource.Drawable.gn_petfriendly,
            Resource.Drawable.gn_festival, Resource.Drawable.gn_other };

        private ToggleButton UpcomingToggle, PopularityToggle;
        private SeekBar DistanceSlider;
        private TextView DistanceLabel;
        private GridView EventTypeGrid;
        private TextSwitcher EventTypeSwitcher;
        private Button SaveFilters;
        /// <summary>
        /// Raised by any change of toggle, slider or event type and cleared at the end of
        /// SetControls; Save writes to Person only while it is true.
        /// </summary>
        private bool FiltersChanged;
        private ProgressDialog LoadingOverlay;

        /// <summary>
        /// Working copies of the person's filters; Person itself changes only in the Save handler.
        /// </summary>
        private int DistanceChosen;
        private bool PopularityChosen;
        private Dictionary<EventType, bool> EventTypesChosen;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.FilterEventsLayout);

            DistanceChosen = ((ApplicationState)this.Application).Person.eventDistance;
            PopularityChosen = ((ApplicationState)this.Application).Person.eventsByPopularity;
            // Copied into a new dictionary so taps leave Person's own filter alone until Save,
            // which then hands Person this dictionary instance.
            EventTypesChosen = new Dictionary<EventType, bool>(((ApplicationState)this.Application).Person.eventTypeFilter);

            this.LoadingOverlay = new ProgressDialog(this);
            this.LoadingOverlay.Indeterminate = true;
            this.LoadingOverlay.SetProgressStyle(ProgressDialogStyle.Spinner);
            this.LoadingOverlay.SetMessage(this.Resources.GetString(Resource.String.SaveMessage));
            this.LoadingOverlay.SetCancelable(false);
            
            UpcomingToggle = FindViewById<ToggleButton>(Resource.Id.EventUpcomingToggle);
            PopularityToggle = FindViewById<ToggleButton>(Resource.Id.EventPopularityToggle);
            DistanceSlider = FindViewById<SeekBar>(Resource.Id.DistanceSlider);
            DistanceLabel = FindViewById<TextView>(Resource.Id.DistanceLabel);
            EventTypeGrid = FindViewById<GridView>(Resource.Id.EventTypesGridView);
            EventTypeSwitcher = FindViewById<TextSwitcher>(Resource.Id.EventTypeSwitcher);
            SaveFilters = FindViewById<Button>(Resource.Id.SaveFilter);
            // Index 0 picks upcoming order and 1 popularity order in ToggleUpcomingPopularity.
            UpcomingToggle.Click += delegate { ToggleUpcomingPopularity(0); };
            PopularityToggle.Click += delegate { ToggleUpcomingPopularity(1); };
            DistanceSlider.ProgressChanged += new EventHandler<SeekBar.ProgressChangedEventArgs>
                (delegate(object sender, SeekBar.ProgressChangedEventArgs e)
                {
                    this.FiltersChanged = true;
                    // Zero is refused: the slider is pushed back to 1, so the least distance that
                    // can be chosen is 1 km.
                    if (e.Progress == 0)
                    {
                        this.DistanceSlider.Progress = 1;
                        this.DistanceLabel.Text = this.Resources.GetString(Resource.String.DistanceFromPerformance)
                            + "  " + this.DistanceSlider.Progress + " " + this.Resources.GetString(Resource.String.GenericKmUnit);
                        this.DistanceChosen = this.DistanceSlider.Progress;
                    }
                    else
                    {
                        this.DistanceLabel.Text = this.Resources.GetString(Resource.String.DistanceFromPerformance)
                            + "  " + e.Progress + " " + this.Resources.GetString(Resource.String.GenericKmUnit);
                        this.DistanceChosen = e.Progress;
                    }
                });

            // Fade in uses the platform animation, fade out the app's own.
            this.EventTypeSwitcher.SetInAnimation(this, Android.Resource.Animation.FadeIn);
            this.EventTypeSwitcher.SetOutAnimation(this, Resource.Animation.FadeOut);
            
            // The adapter gets both glyph arrays, indexed by the same positions EventTypeClicked
            // uses.
            EventTypeGrid.Adapter = new EventTypeFilterAdapter(this, TypeGlyphsOn, TypeGlyphsOff);
            EventTypeGrid.ItemClick += EventTypeClicked;

            // Runs after the slider handler is attached, so the handler sees the slider value that
            // SetControls assigns.
            SetControls();
        }

        private void EventTypeClicked(object sender, AdapterView.ItemClickEventArgs args)
        {
            this.FiltersChanged = true;
            // Every type in ApplicationState.EventTypes must be a key in the filter dictionary, as
            // the indexer throws KeyNotFoundException for a missing one. A tap flips the type: off
            // becomes on with the on glyph and its description shown; on becomes off with the off
            // glyph and the switcher blanked.
            if (!this.EventTypesChosen[((ApplicationState)this.Application).EventTypes[args.Position]])
            {
                ((ImageView)args.View).SetImageResource(this.TypeGlyphsOn[args.Position]);
                this.EventTypesChosen[((ApplicationState)this.Application).EventTypes[args.Position]] = true;
                this.EventTypeSwitcher.SetText(((ApplicationState)this.Application).EventTypes[args.Position].Description());
                
            }
            else
            {
                ((ImageView)args.View).SetImageResource(this.TypeGlyphsOff[args.Position]);
                this.EventTypesChosen[((ApplicationState)this.Application).EventTypes[args.Position]] = false;
                this.EventTypeSwitcher.SetText("");
            }
        }

        /// <summary>
        /// Keeps the two order toggles exclusive by unchecking the other one; PopularityChosen
        /// follows the button tapped. Any index other than 0 or 1 only marks the filters changed.
        /// </summary>
        private void ToggleUpcomingPopularity(int indx)
        {
            FiltersChanged = true;
            switch (indx)
            {
                case 0:
                    this.PopularityToggle.Checked = false;
                    this.PopularityChosen = false;
                    break;

                case 1:
                    this.UpcomingToggle.Checked = false;
                    this.PopularityChosen = true;
                    break;
            }
        }

        private void SetControls()
        {
            // The controls show Person's saved values, which the working copies also hold at this
            // point.
            if (((ApplicationState)this.Application).Person.eventsByPopularity)
            {
                this.PopularityToggle.Checked = true;
                this.UpcomingToggle.Checked = false;
            }
            else
            {
                this.PopularityToggle.Checked = false;
                this.UpcomingToggle.Checked = true;
            }

            // Assigning the slider can fire ProgressChanged, which sets FiltersChanged; the reset
            // at the end of this method undoes that.
            this.DistanceSlider.Progress =((ApplicationState)this.Application).Person.eventDistance;
            this.DistanceLabel.Text = this.Resources.GetString(Resource.String.DistanceFromPerformance)
                + "  " + DistanceSlider.Progress + "  " + this.Resources.GetString(Resource.String.GenericKmUnit);

            // The handler is attached here, so SetControls must run only once or each tap would
            // run the save more than once.
            this.SaveFilters.Click += async delegate
            {
                if (FiltersChanged)
                {
                    ((ApplicationState)this.Application).Person.eventsByPopularity = this.PopularityChosen;
                    ((ApplicationState)this.Application).Person.eventDistance = this.DistanceChosen;
                    ((ApplicationState)this.Application).Person.eventTypeFilter = this.EventTypesChosen;

                    // Person already holds the new values before Update is tried, so they stay in
                    // memory even if Update fails.
                    this.LoadingOverlay.Show();

                    try
                    {
                        await ((ApplicationState)this.Application).Person.Update();
                    }
                    catch
                    {
                        // A failed update only shows a toast; the screen still closes and asks for
                        // a reload.
                        Toast.MakeText(this, this.Resources.GetString(Resource.String.ConnectivityIssue),
                            ToastLength.Long).Show();
                    }

                    this.LoadingOverlay.Dismiss();

                    var resultIntent = new Intent();
                    resultIntent.PutExtra("RELOAD_MAIN_ACTIVITY", "YES");
                    resultIntent.PutExtra("SENDER", 1);
                    // The result code is Canceled even after a save, so the caller learns of the
                    // change from the RELOAD_MAIN_ACTIVITY and SENDER extras.
                    this.SetResult(Result.Canceled, resultIntent);
                    this.Finish();
                }
                else NavUtils.NavigateUpFromSameTask(this);
            };

            // Clears the flag raised by the slider assignment above, so opening and pressing Save
            // with no edits writes nothing.
            FiltersChanged = false;
        }
    }
}
