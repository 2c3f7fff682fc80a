/*
 * Lets the user edit how the people list is filtered: nearest or newest first, photos only or all
 * users, a distance in miles, an age range, and two multi-choice sets for identity and
 * looking-for. OnCreate copies the current values from the application's Person into the *Chosen
 * fields. It wires each control so a change updates those fields and sets FiltersChanged, then
 * SetControls shows the stored values. Each dialog's OK writes its dictionary onto Person and
 * starts an Update at once, while the other choices reach Person only when Save is tapped. Save
 * with nothing changed just navigates up to the parent activity.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using Caldalor;
using Caldalor.Core;
using RangeSlider;

namespace Caldalor.Droid
{
    [Activity (Label = "Filter Settings", 
        Icon = "@drawable/icon", 
        Theme = "@style/Transparent.Modal", 
        ScreenOrientation = ScreenOrientation.Portrait)]
    [MetaData ("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
    public class FilterPeopleActivity : Activity
    {
        // UI
        // Dropdown options
        ToggleButton NearestToggle, NewestToggle;

        /// <summary>
        /// An exclusive pair like the sort toggles: TogglePhotosOnly unchecks the one not clicked
        /// and records the choice in PhotosOnlyChosen.
        /// </summary>
        ToggleButton PhotosOnly, AllUsers;

        // Range Sliders
        RangeSliderView AgeSlider; 
        /// <summary>
        /// Its progress is the distance in miles, and the ProgressChanged handler keeps it at 1 or
        /// more.
        /// </summary>
        SeekBar DistanceSlider;

        // Labels
        TextView AgeLabel, DistanceLabel;

        // Buttons
        Button IdentifyButton;
        Button LookingForButton;
        /// <summary>
        /// Its click handler is added in SetControls rather than OnCreate, so each call to
        /// SetControls adds one more handler.
        /// </summary>
        Button SaveFilters;

        // Variables
        bool FiltersChanged;

        // Overlay
        ProgressDialog LoadingOverlay;

        // Dialog Builders
        private AlertDialog.Builder IdentityDialogBuilder, LookingForDialog;
        /// <summary>
        /// Working copies of the two multi-choice filters. Each dialog replaces its copy with a
        /// fresh copy of the Person's dictionary when it opens, and its OK button assigns that copy
        /// onto Person.
        /// </summary>
        Dictionary<SexualPreference, bool> IdentityChosen = new Dictionary<SexualPreference, bool> ();
        Dictionary<lookingForOpt, bool> LookingForChosen =  new Dictionary<lookingForOpt, bool> ();

        /// <summary>
        /// Pending values that are written onto Person only when Save is tapped while
        /// FiltersChanged is set.
        /// </summary>
        int DistanceChosen;
        int LowAgeChosen;
        int HighAgeChosen;
        bool NearestChosen;
        bool PhotosOnlyChosen;

        /// <summary>
        /// Order matters here: the *Chosen fields and all the views must be set before SetControls
        /// runs, because it reads the views and calls the toggle helpers.
        /// </summary>
        protected override void OnCreate (Bundle savedInstanceState)
        {
            // Original OnCreate
            base.OnCreate (savedInstanceState);
            SetContentView(Resource.Layout.PeopleFilter);

            #region Preferences
            // Initialize Preferences
            IdentityChosen = ((ApplicationState)Application).Person.SexualPreferenceFilter;
            LookingForChosen = ((ApplicationState)Application).Person.LookingForFilter;
            DistanceChosen = ((ApplicationState)Application).Person.peopleDistance;
            LowAgeChosen = ((ApplicationState)Application).Person.agePrefLow;
            HighAgeChosen = ((ApplicationState)Application).Person.agePrefHigh;
            NearestChosen = ((ApplicationState)Application).Person.peopleByNearest;
            PhotosOnlyChosen = ((ApplicationState)Application).Person.PhotosOnly;
            #endregion

            // Display Overlay
            LoadingOverlay = new ProgressDialog(this);
            LoadingOverlay.Indeterminate = true;
            LoadingOverlay.SetProgressStyle(ProgressDialogStyle.Spinner);
            LoadingOverlay.SetMessage(Resources.GetString(Resource.String.updater));
            // Not cancelable, so the user cannot dismiss the spinner while an Update is awaited;
            // only the code that awaits the Update calls Dismiss.
            LoadingOverlay.SetCancelable(false);

            #region UIControls
            // UI Controls
            NearestToggle = FindViewById<ToggleButton> (Resource.Id.NearestToggle);
            NewestToggle = FindViewById<ToggleButton> (Resource.Id.NewestToggle);

            PhotosOnly = FindViewById<ToggleButton> (Resource.Id.PhotosOnly);
            AllUsers = FindViewById<ToggleButton> (Resource.Id.AllUsers);

            AgeSlider = FindViewById<RangeSliderView> (Resource.Id.AgeSlider);
            DistanceSlider = FindViewById<SeekBar> (Resource.Id.DistanceSlider);

            AgeLabel = FindViewById<TextView> (Resource.Id.AgeLabel);
            DistanceLabel = FindViewById<TextView> (Resource.Id.DistanceLabel);

            IdentifyButton = FindViewById<Button> (Resource.Id.IdentifyButton);
            LookingForButton = FindViewById<Button> (Resource.Id.LookingForButton);

            SaveFilters = FindViewById<Button>(Resource.Id.SaveFilters);
            #endregion

            #region Events
            // Events
            NearestToggle.Click += (sender, e) => {
                // Index 0 means nearest and 1 means newest; ToggleNearestNewest unchecks the other
                // toggle.
                ToggleNearestNewest(0);
            };
            NewestToggle.Click += (sender, e) => {
                ToggleNearestNewest(1);
            };

            PhotosOnly.Click += (sender, e) => {
                // Index 0 means photos only and 1 means all users.
                TogglePhotosOnly(0);
            };
            AllUsers.Click += (sender, e) => {
                TogglePhotosOnly(1);
            };

            // Any move marks the filters as changed, even one that ends back at the stored value.
            DistanceSlider.ProgressChanged += ((sender, e) => {
                FiltersChanged = true;
                // Distance
                if(e.Progress == 0) {
                    // Progress 0 is pushed up to 1 so the chosen distance is never zero. For
                    // example, dragging to the left end shows 1 mile and stores DistanceChosen =
                    // 1.
                    DistanceSlider.Progress = 1;
                    DistanceLabel.Text = Resources.GetString(Resource.String.peopleswithinabout) + "  " + DistanceSlider.Progress + " " + Resources.GetString(Resource.String.miles);
                    DistanceChosen = DistanceSlider.Progress;
                } else {
                    DistanceLabel.Text = Resources.GetString(Resource.String.peopleswithinabout) + "  " + (e.Progress) + " " + Resources.GetString(Resource.String.miles);
                    DistanceChosen = e.Progress;
                }

            });

            // The left thumb is the low end of the age range, and the label pairs it with the
            // current RightValue. Convert.ToInt32 rounds the float to the nearest whole number,
            // with halves going to even, so 24.6 is shown and stored as 25.
            AgeSlider.LeftValueChanged += delegate(float value) {
                FiltersChanged = true;
                // Age Update
                AgeLabel.Text = Resources.GetString(Resource.String.agepreferences) + "  " + Convert.ToInt32(value) + " - " + Convert.ToInt32(AgeSlider.RightValue);
                LowAgeChosen = Convert.ToInt32(value);
            };
            // Mirrors the left-thumb handler for the high end, pairing the new value with the
            // current LeftValue.
            AgeSlider.RightValueChanged += delegate(float value) {
                FiltersChanged = true;
                // Age Update
                AgeLabel.Text = Resources.GetString(Resource.String.agepreferences) + "  " + Convert.ToInt32(AgeSlider.LeftValue) + " - " + Convert.ToInt32(value);
                HighAgeChosen = Convert.ToInt32(value);
            };

            IdentifyButton.Click += ((sender, e) => {
                OpenIdentityOptions();
            });

            LookingForButton.Click += ((sender, e) => {
                OpenLookingForOptions();
            });
            #endregion

            // Use the application state properties to set the UI
            SetControls();
        }

        // Toggle
        void TogglePhotosOnly(int indx) {
            // This is set even when the helper is called from SetControls, which clears it again
            // at its end.
            FiltersChanged = true;

            // An index other than 0 or 1 changes no toggle but still marks the filters as changed.
            switch (indx) {
                case 0:
                    AllUsers.Checked = false;
                    PhotosOnlyChosen = true;
                    break;
                case 1:
                    PhotosOnly.Checked = false;
                    PhotosOnlyChosen = false;
                    break;
            }
        }
        /// <summary>
        /// Follows the same scheme as TogglePhotosOnly: 0 keeps Nearest and unchecks Newest, 1 does
        /// the reverse, and NearestChosen records which one was picked.
        /// </summary>
        void ToggleNearestNewest(int indx) {
            FiltersChanged = true;
            switch (indx) {
                case 0:
                    NewestToggle.Checked = false;
                    NearestChosen = true;
                    break;
                case 1:
                    NearestToggle.Checked = false;
                    NearestChosen = false;
                    break;
            }
        }

        // PeopleFilter
        private void SetControls() {
            // Nearest or This Week
            if (((ApplicationState)Application).Person.peopleByNearest) {
                // Both toggle states are set explicitly, then the helper records NearestChosen
                // from them.
                NearestToggle.Checked = true;
                NewestToggle.Checked = false;
                ToggleNearestNewest(0);
            } else {
                NearestToggle.Checked = false;
                NewestToggle.Checked = true;
                ToggleNearestNewest(1);
            }

            // Photos Only or All Users
            if (((ApplicationState)Application).Person.PhotosOnly) {
                PhotosOnly.Checked = true;
                AllUsers.Checked = false;
                TogglePhotosOnly(0);
            } else {
                PhotosOnly.Checked = false;
                AllUsers.Checked = true;
                TogglePhotosOnly(1);
            }

            // Distance
            DistanceSlider.Progress = ((ApplicationState)Application).Person.peopleDistance;
            // The label is built the same way as in the ProgressChanged handler; a stored distance
            // of 25 gives the within-about text, two spaces, 25, a space and the miles text.
            DistanceLabel.Text = Resources.GetString(Resource.String.peopleswithinabout) + "  " + (DistanceSlider.Progress) + " " + Resources.GetString(Resource.String.miles);

            // Age Range
            AgeSlider.LeftValue = ((ApplicationState)Application).Person.agePrefLow;
            AgeSlider.RightValue = ((ApplicationState)Application).Person.agePrefHigh;
            AgeLabel.Text = Resources.GetString(Resource.String.agepreferences) + "  " + Convert.ToInt32(AgeSlider.LeftValue) + " - " + Convert.ToInt32(AgeSlider.RightValue);

            // Identity & LookingFor
            IdentifyButton.Text  = Resources.GetString(Resource.String.iam) + "  " + UserHelpers.GetIdentityFilterString(((ApplicationState)Application).Person);
            // Both button texts come from UserHelpers reading Person, and a dialog's OK rebuilds
            // them the same way.
            LookingForButton.Text = Resources.GetString(Resource.String.iamlookingfor) + "  " + UserHelpers.GetLookingForFilterString(((ApplicationState)Application).Person);

            // Save Filters button
            SaveFilters.Click += (async (sender, e) =>  {
                // A dialog's OK also sets this flag, so after one Save still writes the pending
                // values and runs Update again.
                if (FiltersChanged) {

                    // Save objects that are different
                    ((ApplicationState)Application).Person.peopleByNearest = NearestChosen;
                    ((ApplicationState)Application).Person.peopleDistance = DistanceChosen;
                    ((ApplicationState)Application).Person.agePrefLow = LowAgeChosen;
                    ((ApplicationState)Application).Person.agePrefHigh = HighAgeChosen;
                    ((ApplicationState)Application).Person.PhotosOnly = PhotosOnlyChosen;
                    // The overlay is shown before the await and dismissed after it, whether Update
                    // succeeds or throws; an exception only shows a toast.
                    LoadingOverlay.Show();

                    try {
                        // Update user
                        await ((ApplicationState)Application).Person.Update();
                    } catch {
                        Android.Widget.Toast.MakeText(this, this.Resources.GetString(Resource.String.updateerror), Android.Widget.ToastLength.Long).Show();
                    }

                    LoadingOverlay.Dismiss();

                    // The activity finishes with Result.Canceled even after a save, failed or not.
                    // The extras RELOAD_MAIN_ACTIVITY = YES and SENDER = 0 go back to the activity
                    // that started this one.
                    Intent results = new Intent();
                    results.PutExtra("RELOAD_MAIN_ACTIVITY", "YES");
                    results.PutExtra("SENDER", 0);
                    SetResult(Result.Canceled, results);
                    Finish();
                } else {
                    // With nothing changed, this goes up to the parent named in the
                    // PARENT_ACTIVITY metadata instead of returning a result.
                    NavUtils.NavigateUpFromSameTask(this);
                }
            });

            // This reset comes last because the toggle helpers above set the flag while showing
            // the stored state; without it, Save would treat an untouched screen as changed.
            FiltersChanged = false;
        }

        // Identity
        void OpenIdentityOptions() {
            // A copy, so Cancel leaves the member's filter as it was; OK puts it on the member.
            IdentityChosen = new Dictionary<SexualPreference, bool> (((ApplicationState)Application).Person.SexualPreferenceFilter);

            // Create array of IdentityChosen
            bool[] _identityOptions = new bool[IdentityChosen.Count];

            // The checked array is filled in the dictionary's enumeration order, while
            // IdentityClick maps positions to fixed SexualPreference values. Item i therefore
            // shows the right state only when the i-th key enumerated is the one that mapping
            // gives for i.
            int i = 0;
            foreach (KeyValuePair<SexualPreference, bool> item in ((ApplicationState)Application).Person.SexualPreferenceFilter)
            {
                _identityOptions[i++] = item.Value;
            }

            IdentityDialogBuilder = new AlertDialog.Builder(this);
            IdentityDialogBuilder.SetTitle(Resources.GetString(Resource.String.iam_));
            // Item labels come from the IdentityMulti array resource, and each tap calls
            // IdentityClick with that item's position.
            IdentityDialogBuilder.SetMultiChoiceItems(Resource.Array.IdentityMulti, _identityOptions, IdentityClick);
            IdentityDialogBuilder.SetPositiveButton(Resource.String.okay, IdentitySaved);
            IdentityDialogBuilder.SetNegativeButton(Resource.String.cancel, CancelClicked);
            IdentityDialogBuilder.Show();
        }
        private void IdentitySaved(object sender, DialogClickEventArgs e) {
            // OK both marks the screen as changed and saves at once: Person gets the working copy,
            // the button text is rebuilt from it, and UpdateUser runs under the overlay.
            FiltersChanged = true;
            ((ApplicationState)Application).Person.SexualPreferenceFilter = IdentityChosen;
            IdentifyButton.Text = Resources.GetString(Resource.String.iam) + "  " + UserHelpers.GetIdentityFilterString(((ApplicationState)Application).Person);

            LoadingOverlay.Show();
            // UpdateUser is async void, so this returns before the update finishes; UpdateUser
            // dismisses the overlay itself.
            UpdateUser();
        }
        private void IdentityClick(object sender, DialogMultiChoiceClickEventArgs e) {
            // This has the same value as e.IsChecked.
            bool val = false || e.IsChecked;
            // Positions 0 to 14 map to fixed SexualPreference values, and any other position is
            // ignored. The indexer adds a key the copy lacks; for example, checking item 2 sets
            // Trans to true.
            switch (e.Which)
            {
                case 0:
                    IdentityChosen[SexualPreference.Lesbian] = val;
                    break;
                case 1:
                    IdentityChosen[SexualPreference.Bisexual] = val;
                    break;
                case 2:
                    IdentityChosen[SexualPreference.Trans] = val;
                    break;
                case 3:
                    IdentityChosen[SexualPreference.Transman] = val;
                    break;
                case 4:
                    IdentityChosen[SexualPreference.Transwoman] = val;
                    break;
                case 5:
                    IdentityChosen[SexualPreference.Queer] = val;
                    break;
                case 6:
                    IdentityChosen[SexualPreference.Questioning] = val;
                    break;
                case 7:
                    IdentityChosen[SexualPreference.Intersex] = val;
                    break;
                case 8:
                    IdentityChosen[SexualPreference.GenderQueer] = val;
                    break;
                case 9:
                    IdentityChosen[SexualPreference.Pansexual] = val;
                    break;
                case 10:
                    IdentityChosen[SexualPreference.Asexual] = val;
                    break;
                case 11:
                    IdentityChosen[SexualPreference.Polyamorous] = val;
                    break;
                case 12:
                    IdentityChosen[SexualPreference.Other] = val;
                    break;
                case 13:
                    IdentityChosen[SexualPreference.NoAnswer] = val;
                    break;
                case 14:
                    IdentityChosen[SexualPreference.NoPreference] = val;
                    break;
            }
        }

        // LookingFor
        void OpenLookingForOptions() {
            // The same copy-then-commit scheme as the identity dialog, so Cancel leaves Person's
            // filter untouched.
            LookingForChosen = new Dictionary<lookingForOpt, bool> (((ApplicationState)Application).Person.LookingForFilter);

            // Create array of IdentityChosen
            bool[] _lookingForOptions = new bool[LookingForChosen.Count];

            // Filled in enumeration order, while LookingForClick maps positions 0 to 3 to fixed
            // options, so the two must agree for the checks to show correctly.
            int i = 0;
            foreach (KeyValuePair<lookingForOpt, bool> item in ((ApplicationState)Application).Person.LookingForFilter)
            {
                _lookingForOptions[i++] = item.Value;
            }

            LookingForDialog = new AlertDialog.Builder(this);
            LookingForDialog.SetTitle(Resources.GetString(Resource.String.lookingfor_));
            LookingForDialog.SetMultiChoiceItems(Resource.Array.LookingForMulti, _lookingForOptions, LookingForClick);
            LookingForDialog.SetPositiveButton(Resource.String.okay, LookingForSaved);
            LookingForDialog.SetNegativeButton(Resource.String.cancel, CancelClicked);
            LookingForDialog.Show();
        }
        private void LookingForSaved(object sender, DialogClickEventArgs e) {
            // Same as IdentitySaved: it marks the screen as changed, puts the copy on Person,
            // rebuilds the button text and updates at once.
            FiltersChanged = true;
            ((ApplicationState)Application).Person.LookingForFilter = LookingForChosen;
            LookingForButton.Text = Resources.GetString(Resource.String.iamlookingfor) + "  " + UserHelpers.GetLookingForFilterString(((ApplicationState)Application).Person);

            LoadingOverlay.Show();
            UpdateUser();
        }
        private void LookingForClick(object sender, DialogMultiChoiceClickEventArgs e) {
            bool val = false || e.IsChecked;
            // Positions 0 to 3 are Friendship, Dating, doubleDating and hookups; any other
            // position is ignored.
            switch (e.Which)
            {
                case 0:
                    LookingForChosen[lookingForOpt.Friendship] = val;
                    break;
                case 1:
                    LookingForChosen[lookingForOpt.Dating] = val;
                    break;
                case 2:
                    LookingForChosen[lookingForOpt.doubleDating] = val;
                    break;
                case 3:
                    LookingForChosen[lookingForOpt.hookups] = val;
                    break;
            }
        }

        // Called when saving date in Identity or LookingFor dialogs
        private async void UpdateUser() {
            // Any exception from Update is caught and shown as a toast, and the overlay is
            // dismissed on both paths after the await.
            try {
                // Update user
                await ((ApplicationState)Application).Person.Update();
            } catch {
                Android.Widget.Toast.MakeText(this, this.Resources.GetString(Resource.String.updateerror), Android.Widget.ToastLength.Long).Show();
            }

            LoadingOverlay.Dismiss();
        }

        // Cancel - Do nothing
        private void CancelClicked(object sender, DialogClickEventArgs e) {
        }

    }
}
