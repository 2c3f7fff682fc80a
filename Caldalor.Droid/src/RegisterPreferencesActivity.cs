/*
 * Collects the user's preferences during registration: what they are looking for (toggle cells
 * built from a string array), their identity (a multi-choice dialog) and their relationship status
 * (a single-choice dialog). The choices are kept in two enum-keyed dictionaries and one field
 * until Next is pressed. Validate then checks that all three are answered and writes them,
 * together with a fixed set of default search filters, onto the application's shared Person. It
 * awaits Person.Update on a pool thread and opens RegisterPhotoActivity on success or shows an
 * error toast on failure. BuildDictionaries must run before anything that reads or indexes the
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Android.Media;
using Android.Support.V4.App;
using Android.Support.V13.App;
using Android.Graphics;
using Caldalor.Core;
using System.Threading;

namespace Caldalor.Droid
{
	/// <summary>
	/// Locked to portrait, and the soft keyboard pans the window instead of resizing it.
	/// </summary>
	[Activity (Label = "RegisterPreferencesActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode= SoftInput.AdjustPan)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.RegisterLocationActivity")]
    public class RegisterPreferencesActivity : Activity
    {
        /// <summary>
        /// Non-cancelable spinner shown while Person.Update runs; it is dismissed on both the
        /// success and the failure path.
        /// </summary>
        ProgressDialog LoadingOverlay;

		/// <summary>
		/// Summary text built by CloseDialog; Validate treats empty text as an unanswered question.
		/// </summary>
		TextView IdentityInput;
		TextView RelationshipInput;
		/// <summary>
		/// One entry per lookingForOpt value, flipped by ToggleButtonState; Validate requires at
		/// least one true.
		/// </summary>
		Dictionary<lookingForOpt, Boolean> LookingForDict;
		/// <summary>
		/// One entry per SexualPreference value; its value order also supplies the checked states
		/// of the identity dialog.
		/// </summary>
		Dictionary<SexualPreference, Boolean> IdentityDict;
		/// <summary>
		/// Starts as Single to match item 0, which the relationship dialog preselects.
		/// </summary>
		RelationshipStatus RelationshipStatusChosen = RelationshipStatus.Single;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
			
   			// Create your application here
            SetContentView (Resource.Layout.Register_Preferences);

            ActionBar.Hide();

            LoadingOverlay = new ProgressDialog(this) { Indeterminate = true };
            LoadingOverlay.SetProgressStyle(ProgressDialogStyle.Spinner);
            LoadingOverlay.SetMessage(Resources.GetString(Resource.String.LoadingText));
            LoadingOverlay.SetCancelable(false);

            var steps = FindViewById<LinearLayout>(Resource.Id.steps);
			// Image views returned by ImageService.DrawProgress are appended to the steps layout.
			foreach (ImageView step in ImageService.DrawProgress(this, 3, 6))
			{
				steps.AddView(step);
			}

			// Must precede DrawLookingFor and the dialog handlers, which index into both
			// dictionaries and would throw on null dictionaries.
			BuildDictionaries();

			DrawLookingFor ();

			var IdentityLayout = FindViewById<RelativeLayout>(Resource.Id.layoutIdentity);
			var RelationshipLayout = FindViewById<RelativeLayout>(Resource.Id.layoutRelationship);

			IdentityInput = FindViewById<TextView>(Resource.Id.identity);
			RelationshipInput = FindViewById<TextView>(Resource.Id.relationship);

			IdentityLayout.Click += OpenIdentityOptions;
			RelationshipLayout.Click += OpenRelationshipOptions;

			var nextButton = FindViewById<Button> (Resource.Id.btnNext);
			nextButton.Click += Validate;

			var backButton = FindViewById<Button> (Resource.Id.btnBack);
			backButton.Click += (sender, e) =>
			{
				AndroidService.NavigateUp(this, false);
			};
        }

		/// <summary>
		/// Relationship text is only set by CloseDialog, so the default Single counts only once a
		/// dialog has been confirmed. Because CloseDialog serves both dialogs, confirming the
		/// identity dialog alone also fills in the relationship text.
		/// </summary>
		void Validate (object sender, EventArgs e)
		{
			if(!string.IsNullOrEmpty(RelationshipInput.Text) && !string.IsNullOrEmpty(IdentityInput.Text) && LookingForDict.ContainsValue(true))
			{
		        RunOnUiThread (()=>
		        {
		           LoadingOverlay.Show();
		        });

				// Query arrays hold only the selected keys, e.g. Friendship and Dating toggled on
				// gives LFQuery = [Friendship, Dating] in dictionary enumeration order.
				List<SexualPreference> SPQuery = new List<SexualPreference>();
    			List<lookingForOpt> LFQuery = new List<lookingForOpt>();

    			foreach (var item in LookingForDict) {
    				if (item.Value) {
    					LFQuery.Add (item.Key);
    				}
    			}

    			foreach (var item in IdentityDict) {
    				if (item.Value) {
    					SPQuery.Add (item.Key);
    				}
    			}

				// Default search filters, independent of the user's own answers: every looking-for
				// option on, every identity on except Trans, and no event type selected.
				var lookingForDictNewFilter = new Dictionary<lookingForOpt, Boolean>();
				var sexualPreferenceDictNewFilter = new Dictionary<SexualPreference, Boolean>();
				var eventTypeDictNewFilter = new Dictionary<EventType, Boolean>();

				foreach (lookingForOpt lfOpt in Enum.GetValues(typeof(lookingForOpt))){
					lookingForDictNewFilter.Add(lfOpt, true);
				}

				foreach (SexualPreference spOpt in Enum.GetValues(typeof(SexualPreference))){
					if (spOpt != SexualPreference.Trans) { // Removed Trans from default search
						sexualPreferenceDictNewFilter.Add (spOpt, true);
					} else {
						sexualPreferenceDictNewFilter.Add (spOpt, false);						
					}
				}

				foreach (EventType etOpt in Enum.GetValues(typeof(EventType))){
					eventTypeDictNewFilter.Add (etOpt, false);
				}

				((ApplicationState)Application).Person.LookingForFilter = lookingForDictNewFilter;
				((ApplicationState)Application).Person.SexualPreferenceFilter = sexualPreferenceDictNewFilter;
				((ApplicationState)Application).Person.eventTypeFilter = eventTypeDictNewFilter;

				((ApplicationState)Application).Person.peopleByNearest = true;
				((ApplicationState)Application).Person.PhotosOnly = true;
				((ApplicationState)Application).Person.eventsByPopularity = false;
				((ApplicationState)Application).Person.eventDistance = 50;
				((ApplicationState)Application).Person.peopleDistance = 50;
				((ApplicationState)Application).Person.agePrefLow = 18;
				((ApplicationState)Application).Person.agePrefHigh = 60;

				((ApplicationState)Application).Person.LookingForQuery = LFQuery.ToArray();
				((ApplicationState)Application).Person.SexualPreferenceQuery = SPQuery.ToArray();
				((ApplicationState)Application).Person.LookingFor = LookingForDict;
				((ApplicationState)Application).Person.SexualPreference = IdentityDict;
				((ApplicationState)Application).Person.RelationshipStatus = RelationshipStatusChosen;

    			// Update is awaited off the UI thread, and all view work is marshalled back with
    			// RunOnUiThread. On any exception the Person fields set above stay changed, and
    			// the user stays on this screen.
    			ThreadPool.QueueUserWorkItem (async o => {
		          try
		          {
		              await ((ApplicationState)Application).Person.Update();

  		              RunOnUiThread(() => { 
						  LoadingOverlay.Dismiss();
			              var photoIntent = new Intent (this, typeof(RegisterPhotoActivity));                                          
						  StartActivity(photoIntent);
					  });
		          }catch{
					  RunOnUiThread(() => { 
						  LoadingOverlay.Dismiss();
						  Toast.MakeText(this, this.Resources.GetString(Resource.String.GeneralError), ToastLength.Long).Show();
                      });    
	              }
				});
			} else {
				Toast.MakeText(this, this.Resources.GetString(Resource.String.InvalidFields), ToastLength.Long).Show();
			}
		}

		/// <summary>
		/// Rebuilds both dictionaries with every enum value false, inserted in Enum.GetValues
		/// order.
		/// </summary>
		private void BuildDictionaries()
		{
			LookingForDict = new Dictionary<lookingForOpt, bool>();
			IdentityDict = new Dictionary<SexualPreference, bool>();

			//inicialize all preferences to false
			foreach (lookingForOpt enumo in Enum.GetValues(typeof(lookingForOpt)))
			{
				LookingForDict.Add(enumo, false);
			}
			
			foreach (SexualPreference enumo in Enum.GetValues(typeof(SexualPreference)))
			{
				IdentityDict.Add(enumo, false);
			}
		}

		//Commitment option
		void OpenRelationshipOptions (object sender, EventArgs e)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this);
			alert.SetTitle(this.Resources.GetString(Resource.String.RelationshipQ));

			// Item 0 is always preselected, even after another status was chosen earlier;
			// positions are mapped to statuses by RelationshipStatusClick.
			alert.SetSingleChoiceItems (Resource.Array.Relationship, 0, RelationshipStatusClick);
			
			alert.SetPositiveButton(Resource.String.Ok, CloseDialog);                        

			alert.Show();
		}

		void RelationshipStatusClick(object sender, DialogClickEventArgs e)
		{
			// e.Which is the tapped position in the Relationship array; positions other than 0 to
			// 4 leave the current choice unchanged.
			switch (e.Which)
			{
				case 0:
					RelationshipStatusChosen = RelationshipStatus.Single;
				break;
				case 1:
					RelationshipStatusChosen = RelationshipStatus.Relationship;
				break;
				case 2:
					RelationshipStatusChosen = RelationshipStatus.Complicated;
				break;
				case 3:
					RelationshipStatusChosen = RelationshipStatus.Poly;
				break;
				case 4:
					RelationshipStatusChosen = RelationshipStatus.NoAnswer;
				break;
			}
		}	

		void OpenIdentityOptions (object sender, EventArgs e)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this);
			alert.SetTitle(this.Resources.GetString(Resource.String.IdentityQ));

			// The initial checked states rely on IdentityDict's enumeration order lining up with
			// the array positions that IdentityClick maps explicitly.
			alert.SetMultiChoiceItems(Resource.Array.Identity, IdentityDict.Values.ToArray(), IdentityClick);

			alert.SetPositiveButton(Resource.String.Ok, CloseDialog);                        

			alert.Show();
		}

		void IdentityClick(Object sender, DialogMultiChoiceClickEventArgs e)
		{
			Boolean value = false;

			if (e.IsChecked)
			{
				value = true;
			}

			// Positions 0 to 13 each map to one fixed SexualPreference; any other position changes
			// nothing.
			switch(e.Which)
			{
				case 0:
					this.IdentityDict[SexualPreference.Lesbian] = value;
				break;

				case 1:
					this.IdentityDict[SexualPreference.Bisexual] = value;
				break;

				case 2:
					this.IdentityDict[SexualPreference.Trans] = value;
				break;

				case 3:
					this.IdentityDict[SexualPreference.Transman] = value;
				break;

				case 4:
					this.IdentityDict[SexualPreference.Transwoman] = value;
				break;

				case 5:
					this.IdentityDict[SexualPreference.Queer] = value;
				break;

				case 6:
					this.IdentityDict[SexualPreference.Questioning] = value;
				break;

				case 7:
					this.IdentityDict[SexualPreference.Intersex] = value;
				break;

				case 8:
					this.IdentityDict[SexualPreference.GenderQueer] = value;
				break;

				case 9:
					this.IdentityDict[SexualPreference.Pansexual] = value;
				break;

				case 10:
					this.IdentityDict[SexualPreference.Asexual] = value;
				break;

				case 11:
					this.IdentityDict[SexualPreference.Polyamorous] = value;
				break;

				case 12:
					this.IdentityDict[SexualPreference.Other] = value;
				break;

				case 13:
					this.IdentityDict[SexualPreference.NoAnswer] = value;
				break;
			}
		}

		/// <summary>
		/// Shared OK handler for both dialogs, so it rebuilds both summaries each time. Example:
		/// with Lesbian and Queer checked, the text becomes their descriptions joined by ", ". With
		/// nothing checked it stays empty.
		/// </summary>
		void CloseDialog(Object sender, DialogClickEventArgs e)
		{
			IdentityInput.Text = string.Empty;
			RelationshipInput.Text = RelationshipStatusChosen.Description();

			foreach(var item in IdentityDict)
			{
				if(item.Value == true)
				{
					IdentityInput.Text += item.Key.Description() + ", ";
				}
			}

			// Strips the trailing ", " left by the loop above; empty text is left as it is.
			if(IdentityInput.Text.Length > 2)
			{
				IdentityInput.Text = IdentityInput.Text.Remove(IdentityInput.Text.Length - 2);
			}
		}

		private void DrawLookingFor() 
		{
			var LFLayout = FindViewById<LinearLayout>(Resource.Id.containerLayout);
			var LFLayout2 = FindViewById<LinearLayout>(Resource.Id.containerLayout2);
		
			// The first two strings go into containerLayout and the rest into containerLayout2,
			// e.g. four entries give positions 0 and 1 in the first layout and 2 and 3 in the
			// second.
			int count = 0;

			foreach(var lf in this.Resources.GetStringArray(Resource.Array.LookingFor))
			{
				if (count <=1 ){ 
					var LFCell = LayoutInflater.Inflate(Resource.Layout.RegisterPreferenceButton, LFLayout, false);
					TextView LFLabel = LFCell.FindViewById<TextView> (Resource.Id.cellContent);
					// Lowercased for display only; the closure passes the original lf, because
					// ToggleButtonState matches exact, case-sensitive text.
					LFLabel.Text = lf.ToLower();
					LFCell.Click += (object sender, EventArgs e) => {
						ToggleButtonState (LFCell, lf);
					};
					LFLayout.AddView(LFCell);
				} else {
					var LFCell = LayoutInflater.Inflate(Resource.Layout.RegisterPreferenceButton, LFLayout2, false);
					TextView LFLabel = LFCell.FindViewById<TextView> (Resource.Id.cellContent);
					LFLabel.Text = lf.ToLower();
					LFCell.Click += (object sender, EventArgs e) => {
						ToggleButtonState (LFCell, lf);
					};
					LFLayout2.AddView(LFCell);
				}
				count++;
			}
		}

		private void ToggleButtonState(View cell, string lf)
		{
			Boolean selected = false;

			// Only these four strings change LookingForDict. Any other text leaves selected false,
			// so the cell shows check_off and no entry changes.
			switch(lf){
				case "Friendship": 
					LookingForDict[lookingForOpt.Friendship] = !LookingForDict[lookingForOpt.Friendship];
					selected = LookingForDict[lookingForOpt.Friendship];
				break;

				case "Dating": 
					LookingForDict[lookingForOpt.Dating] = !LookingForDict[lookingForOpt.Dating];
					selected = LookingForDict[lookingForOpt.Dating];
				break;
				
				case "Double Dating": 
					LookingForDict[lookingForOpt.doubleDating] = !LookingForDict[lookingForOpt.doubleDating];
					selected = LookingForDict[lookingForOpt.doubleDating];
					break;
				
				case "Hookups": 
					LookingForDict[lookingForOpt.hookups] = !LookingForDict[lookingForOpt.hookups];
					selected = LookingForDict[lookingForOpt.hookups];
					break;
				default: break;
			}
				
			// The image follows the dictionary value after the toggle, so alternate taps on a
			// known option switch it between on and off.
			ImageView button = cell.FindViewById<ImageView> (Resource.Id.cellCheck);
			if(selected) 
			{
				button.SetImageDrawable(this.Resources.GetDrawable(Resource.Drawable.check_on));
			}
			else 
			{
				button.SetImageDrawable(this.Resources.GetDrawable(Resource.Drawable.check_off));
			}
			
		}
    }
}
