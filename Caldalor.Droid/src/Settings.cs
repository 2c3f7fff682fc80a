/*
 * Five settings activities opened from the drawer menu. All except the support screen are locked
 * to portrait. Each one styles its action bar from the shared ApplicationState and returns to its
 * parent through AndroidService.NavigateUp. The two safety screens only show fixed text. The
 * account and location screens copy the signed-in Person from ApplicationState into their widgets,
 * write the widget values back into that same Person on save, and push it with Person.Update while
 * a non-cancelable spinner blocks input. A failed update dismisses the spinner and shows a toast,
 * but the edited values stay on the in-memory Person.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Android.Util;
using Kinvey.Core;

using Caldalor.Core;

using Android.Content.PM;



using System.Linq;

namespace Caldalor.Droid
{
	/// <summary>
	/// Shows a fixed explanation of how the zip code and distance are used, placed in the
	/// SafetyMessage text view of the generic web-view layout.
	/// </summary>
	[Activity (Label = "Geolocation", Icon="@drawable/safety", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaDataAttribute("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class SafeGeolocActivity : Activity
	{
		public SafeGeolocActivity()
		{

		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.GenericWebviewActivity);
			// The `as` cast relies on the app's Application being ApplicationState. Otherwise it
			// yields null and this line throws.
			ActionBar.SetBackgroundDrawable ((Application as ApplicationState).ActionBarBackground);

			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);

			var Message = FindViewById<TextView> (Resource.Id.SafetyMessage);
			Message.Text = "We ask for your zip code in order to load people and events closest to you. \n\nWith the app’s location settings, other users can see approximately how many feet away you are from them. The distance in feet away will be shown on your profile. For your safety, no one can pinpoint your exact location. \n\nYou have the option of anonymizing your distance from other users. Open the side menu, and go to Settings, and switch off your GPS location.";
		}

		/// <summary>
		/// Sets ApplicationState.PageSaver to 1 for the settings item and 0 for the safety item,
		/// and leaves it unchanged for any other item such as Home. It then navigates up whichever
		/// item was tapped.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item) {
			if(item.ItemId == Resource.Id.settings){
				(Application as ApplicationState).PageSaver = 1;
			}
			else if (item.ItemId == Resource.Id.safety) {
				(Application as ApplicationState).PageSaver = 0;
			}
			AndroidService.NavigateUp (this, true);
			return base.OnOptionsItemSelected (item);
		}
	}

	/// <summary>
	/// Follows the same flow as the geolocation screen, but shows the longer safety guidelines
	/// text.
	/// </summary>
	[Activity (Label = "@string/Guidelines", Icon="@drawable/safety", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaDataAttribute("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class SafeGuidelinesActivity : Activity
	{
		public SafeGuidelinesActivity()
		{

		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.GenericWebviewActivity);
			ActionBar.SetBackgroundDrawable ((Application as ApplicationState).ActionBarBackground);

			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);

			var Message = FindViewById<TextView> (Resource.Id.SafetyMessage);
			// Lets the TextView scroll its own content, because the guidelines text can be taller
			// than the view.
			Message.MovementMethod = new Android.Text.Method.ScrollingMovementMethod ();
			Message.Text = "Though we will do our best to invoke a sense of community and safey through our staff’s monitoring, there are bound to be a few bad seeds that pass under our noses. Be careful to make the right choices to keep yourself safe. Remember, always listen to your gut! And, keep the following in mind:\n\n1) Be careful about revealing information about yourself if you don’t personally know that user. This includes your name, phone number, address, or any other personal information. Do not post any personal information in your public profile.\n\n2) Remember, safety comes first! If you do decide to meet a user, ALWAYS choose a public setting. It’s also wise to have a friend contact you at some point to check in on you. \n\n3) Be wary of imposters! Some people may lie about who they are or they may put up a fake picture. Don’t be led into false pretenses before you can confirm for yourself who that person is (in a public setting).\n\n4) Go with your gut instinct! Always be concerned for your safety and make the best choices for you. Never let anyone persuade you to do anything that makes you uncomfortable. \n\n5) Remember, we will be monitoring the app through our backend. But, we might not always catch something. Suspiscous users should be “flagged” through the option at the bottom of their profile.";
		}

		/// <summary>
		/// Uses the same PageSaver bookkeeping and navigation as the geolocation screen.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item) {
			if(item.ItemId == Resource.Id.settings){
				(Application as ApplicationState).PageSaver = 1;
			}
			else if (item.ItemId == Resource.Id.safety) {
				(Application as ApplicationState).PageSaver = 0;
			}
			AndroidService.NavigateUp (this, true);
			return base.OnOptionsItemSelected (item);
		}
	}
		

	/// <summary>
	/// Shows the account email, lets the user toggle hiding age and location, and can request a
	/// password reset email.
	/// </summary>
	[Activity (Label = "Account", Icon="@drawable/settings", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaDataAttribute("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class AccountSettingsActivity : Activity
	{
		/// <summary>
		/// These are fields rather than locals because SaveSettings reads their Checked state after
		/// PopulateData has assigned them.
		/// </summary>
		Switch LocSwitch;
		Switch AgeSwitch;
		/// <summary>
		/// One spinner is shared by the reset and save flows, and its message is set before each
		/// Show. Because it is not cancelable, the user cannot start a second action while one is
		/// pending.
		/// </summary>
		ProgressDialog  LoadingOverlay  { get; set; }
		public AccountSettingsActivity() 
		{

		}

		protected override void OnCreate (Bundle savedInstanceState)
		{

			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.Settings);
			ActionBar.SetBackgroundDrawable ((Application as ApplicationState).ActionBarBackground);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);
			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetCancelable (false);
			// Must run after SetContentView, since it looks up views in the inflated Settings
			// layout.
			PopulateData ();

		}

		void PopulateData()
		{
			var EmailText = FindViewById<TextView> (Resource.Id.accountemail);
			var PasswordText = FindViewById<TextView> (Resource.Id.accountpassword);
			var ResetButton = FindViewById<Button> (Resource.Id.resetbutton);
			AgeSwitch = FindViewById<Switch> (Resource.Id.ageswitch);
			LocSwitch = FindViewById<Switch> (Resource.Id.locswitch);
			var SaveButton = FindViewById<Button> (Resource.Id.savebtn);
			EmailText.Text = (Application as ApplicationState).Person.Email;
			// Only a fixed mask is shown; nothing is read from Person for this field.
			PasswordText.Text = "•••";
			// These checks only turn switches on. When a flag is false, the switch keeps whatever
			// state the layout gives it.
			if ((Application as ApplicationState).Person.HideAge) {
				AgeSwitch.Checked = true;
			}
			if ((Application as ApplicationState).Person.HideLoc) {
				LocSwitch.Checked = true;
			}

			// Attached once per OnCreate, and each click starts its own async reset or save.
			SaveButton.Click += SaveSettings;
			ResetButton.Click += ResetPassword;
		}

		/// <summary>
		/// If the reset call throws, the overlay is dismissed and a failure toast is shown.
		/// </summary>
		private async void ResetPassword(object sender, EventArgs e)
		{
			LoadingOverlay.SetMessage (Resources.GetString(Resource.String.Resetting));
			LoadingOverlay.Show ();
			try{
				await (Application as ApplicationState).Person.ResetPassword();
			} catch {
				LoadingOverlay.Dismiss ();
				Toast.MakeText (this, this.Resources.GetString (Resource.String.ConnectivityIssue), ToastLength.Short).Show ();
				return;
			}
			// On success the toast appends Person.Email after the ResetSentTo string, separated by
			// a space.
			LoadingOverlay.Dismiss ();
			Toast.MakeText (this, (Resources.GetString(Resource.String.ResetSentTo) + " " + (Application as ApplicationState).Person.Email), ToastLength.Short).Show ();
		}

		/// <summary>
		/// Copies the switch states into the shared Person before the server call. If Update
		/// throws, the Person keeps the new flags while the screen stays open with the
		/// DataSaveFailed toast.
		/// </summary>
		private async void SaveSettings(object sender, EventArgs e)
		{
			// POST TO SERVER
			(Application as ApplicationState).Person.HideAge = AgeSwitch.Checked;
			(Application as ApplicationState).Person.HideLoc = LocSwitch.Checked;
			LoadingOverlay.SetMessage(Resources.GetString(Resource.String.Saving));
			LoadingOverlay.Show ();
			try{
				await (Application as ApplicationState).Person.Update();
			} catch {
				LoadingOverlay.Dismiss ();
				Toast.MakeText (this, this.Resources.GetString (Resource.String.DataSaveFailed), ToastLength.Short).Show ();
				return;
			}
			LoadingOverlay.Dismiss ();
			// Navigation only happens after a successful Update; a failure returns early above.
			AndroidService.NavigateUp (this, true);
			Toast.MakeText (this, (Resources.GetString(Resource.String.Saved)), ToastLength.Short).Show ();
		}

		/// <summary>
		/// Any menu item, including Home, navigates up without saving.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item) {
			AndroidService.NavigateUp (this, true);
			return base.OnOptionsItemSelected (item);
		}
	}



	/// <summary>
	/// Lets the user choose between device location and a typed zip code, and whether their
	/// location is hidden from others.
	/// </summary>
	[Activity (Label="Location", Icon="@drawable/settings", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaDataAttribute("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class LocationSettingsActivity : Activity
	{
		ProgressDialog  LoadingOverlay  { get; set; }
		/// <summary>
		/// A working copy of Person.useLocation that taps toggle. It is written back to Person only
		/// on the save paths in SaveSettings.
		/// </summary>
		bool UseLocation;
		ImageView UseLocCheck;
		Switch LocSwitch;
		EditText PostalInput;

		public LocationSettingsActivity()
		{

		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.LocationSettings);
			ActionBar.SetBackgroundDrawable ((Application as ApplicationState).ActionBarBackground);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetCancelable (false);
			PopulateData ();
		}

		void PopulateData()
		{
			PostalInput = FindViewById<EditText> (Resource.Id.postalinput);
			UseLocCheck = FindViewById<ImageView> (Resource.Id.uselocation);
			var locationtext = FindViewById<TextView> (Resource.Id.locationtext);
			LocSwitch = FindViewById<Switch> (Resource.Id.locswitch);
			var SaveButton = FindViewById<Button> (Resource.Id.locsavebtn);

			// The image mirrors UseLocation: the check drawable when true, tocheck when false.
			// ToggleUseLoc keeps the two in step afterwards.
			if ((Application as ApplicationState).Person.useLocation == true) {
				UseLocation = true;
				UseLocCheck.SetImageDrawable(this.Resources.GetDrawable(Resource.Drawable.check));
			}
			else {
				UseLocation = false;
				UseLocCheck.SetImageDrawable(this.Resources.GetDrawable(Resource.Drawable.tocheck));
			}

			// Because of the OR with the current state, this can only turn the switch on. A switch
			// already on from the layout stays on even when HideLoc is false.
			LocSwitch.Checked = LocSwitch.Checked || (Application as ApplicationState).Person.HideLoc;
				
			// Tapping either the image or its label flips the same flag.
			UseLocCheck.Click += ToggleUseLoc;
			locationtext.Click += ToggleUseLoc;
			SaveButton.Click += SaveSettings;
			PostalInput.Text = (Application as ApplicationState).Person.Zip;
		}

		/// <summary>
		/// Geocodes the zip text before branching, so the lookup runs even when device location is
		/// chosen. If UseLocation is true, only HideLoc and useLocation are saved and the zip is
		/// ignored. If it is false and GetCoordFromString returns coordinates, the zip text and a
		/// KinveyLocation built from them are saved as well. If it returns null, Person is left
		/// untouched and a NoZipCode toast replaces the spinner.
		/// </summary>
		private async void SaveSettings(object sender, EventArgs e)
		{
			LoadingOverlay.SetMessage (Resources.GetString(Resource.String.Saving));
			LoadingOverlay.Show ();
			var Coords = await UserHelpers.GetCoordFromString (PostalInput.Text, this);
			if (UseLocation == true) {
				(Application as ApplicationState).Person.HideLoc = LocSwitch.Checked;
				(Application as ApplicationState).Person.useLocation = UseLocation;

				SaveAndNavigateUp ();
			} else if (Coords != null) {
				(Application as ApplicationState).Person.HideLoc = LocSwitch.Checked;
				(Application as ApplicationState).Person.useLocation = UseLocation;
				(Application as ApplicationState).Person.Zip = PostalInput.Text;
				(Application as ApplicationState).Person.ZipGeoLocation = new KinveyLocation(Coords);
				SaveAndNavigateUp ();
			} else {
				LoadingOverlay.Dismiss ();
				Toast.MakeText (this, Resources.GetString (Resource.String.NoZipCode), ToastLength.Short).Show ();
			}
		}


		/// <summary>
		/// Dismisses the spinner that SaveSettings showed, on both success and failure.
		/// SaveSettings calls it without awaiting, so SaveSettings returns while Update is still
		/// running.
		/// </summary>
		private async void SaveAndNavigateUp(){
			try {
				await (Application as ApplicationState).Person.Update ();
				LoadingOverlay.Dismiss ();
				AndroidService.NavigateUp (this, true);
				Toast.MakeText (this, (Resources.GetString (Resource.String.Saved)), ToastLength.Short).Show ();
			}
			catch {
				LoadingOverlay.Dismiss ();
				Toast.MakeText (this, this.Resources.GetString (Resource.String.DataSaveFailed), ToastLength.Short).Show ();
			}
		}

		/// <summary>
		/// Swaps the image based on the old value, then inverts UseLocation. Example: true shows
		/// tocheck and becomes false. Nothing reaches Person until SaveSettings.
		/// </summary>
		private void ToggleUseLoc(object sender, EventArgs e)
		{
			if (UseLocation == true) {
				UseLocCheck.SetImageDrawable (this.Resources.GetDrawable (Resource.Drawable.tocheck));
			} else {
				UseLocCheck.SetImageDrawable(this.Resources.GetDrawable(Resource.Drawable.check));
			}

			UseLocation = !UseLocation;
			System.Console.WriteLine (UseLocation);
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {
			AndroidService.NavigateUp (this, true);
			return base.OnOptionsItemSelected (item);
		}
	}

	/// <summary>
	/// Unlike the other settings screens, this one is not locked to portrait. Its single button
	/// opens an email draft addressed to support.
	/// </summary>
	[Activity (Label = "Support", Icon="@drawable/settings")]
	[MetaDataAttribute("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class SupportSettingsActivity : Activity
	{
		public SupportSettingsActivity()
		{

		}

		protected override void OnCreate (Bundle savedInstanceState)
		{

			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.SupportSettings);
			ActionBar.SetBackgroundDrawable ((Application as ApplicationState).ActionBarBackground);

			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);
			var contactButton = FindViewById<Button> (Resource.Id.contactdeveloper);
			contactButton.Click += OpenEmail;
		}

		/// <summary>
		/// Builds an ACTION_SEND intent whose subject carries the user's first name and whose body
		/// carries their email and Id, so the request identifies the account. If no installed app
		/// can handle it, StartActivity throws ActivityNotFoundException.
		/// </summary>
		private void OpenEmail(object sender, EventArgs e)
		{
			Intent email = new Intent(Android.Content.Intent.ActionSend);
			email.PutExtra(Intent.ExtraEmail, new string[]{"support@helpdesk.example"});
			email.PutExtra(Intent.ExtraSubject, "App support request from " + (Application as ApplicationState).Person.FirstName);
			email.PutExtra(Intent.ExtraText, "From user " + (Application as ApplicationState).Person.Email + " (" + (Application as ApplicationState).Person.Id + ")");

			#pragma warning disable 618
			email.SetType("message/rfc822");
			#pragma warning restore 618

			StartActivity(email);
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {
			AndroidService.NavigateUp (this, true);
			return base.OnOptionsItemSelected (item);
		}
	}


}
