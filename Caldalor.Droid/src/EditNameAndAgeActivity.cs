/*
 * Copies the shared Person from ApplicationState into a name field, a date picker and a check box
 * when the screen opens. SaveNameAndAge is the only place that changes the model. It validates the
 * name, writes the three values onto that same shared object and then stores it with Update.
 * Because the values are assigned before the network call, a failed save still leaves them on the
 * in-memory member while the screen stays open for another try.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Caldalor.Core;

namespace Caldalor.Droid
{
	/// <summary>
	/// Edits the member's first name, birthday and whether the age is hidden. A save answers the
	/// profile screen with Ok; leaving otherwise answers Canceled.
	/// </summary>
	[Activity (Label = "Profile", Icon = "@drawable/profile", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class EditNameAndAgeActivity : Activity
	{
		EditText FirstName;
		DatePicker Birthday;
		CheckBox HideAge;
		ProgressDialog LoadingOverlay;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.EditNameAndAge);
			ActionBar.SetBackgroundDrawable (((ApplicationState)Application).ActionBarBackground);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);

			// Not cancelable, so the member cannot dismiss the spinner and act on the screen while
			// Update is still running.
			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (Resources.GetString (Resource.String.saving_profile));
			LoadingOverlay.SetCancelable (false);

			FirstName = FindViewById<EditText> (Resource.Id.edit_name_name);
			Birthday = FindViewById<DatePicker> (Resource.Id.edit_name_birthday);
			HideAge = FindViewById<CheckBox> (Resource.Id.edit_name_hide_age_check);
			var Save = FindViewById<Button> (Resource.Id.edit_name_save_button);

			// The same object SaveNameAndAge later edits in place, so the fields start from
			// whatever the app holds for the signed-in member.
			Person person = ((ApplicationState)Application).Person;
			FirstName.Text = person.FirstName;
			Birthday.DateTime = person.Birthday;
			HideAge.Checked = person.HideAge;

			Save.Click += SaveNameAndAge;
		}

		async void SaveNameAndAge (object sender, EventArgs e)
		{
			// An empty field stops here with a toast, before any value is copied onto the member.
			if (string.IsNullOrEmpty (FirstName.Text)) {
				Toast.MakeText (this, Resources.GetString (Resource.String.NameIsTooShort), ToastLength.Long).Show ();
				return;
			}

			((ApplicationState)Application).Person.FirstName = FirstName.Text.Trim ();
			((ApplicationState)Application).Person.Birthday = Birthday.DateTime;
			((ApplicationState)Application).Person.HideAge = HideAge.Checked;

			// Both the failure path and the success path dismiss the overlay before showing a
			// toast or finishing.
			LoadingOverlay.Show ();
			try {
				await ((ApplicationState)Application).Person.Update ();
			} catch {
				LoadingOverlay.Dismiss ();
				Toast.MakeText (this, Resources.GetString (Resource.String.DataSaveFailed), ToastLength.Short).Show ();
				return;
			}
			LoadingOverlay.Dismiss ();

			SetResult (Result.Ok);
			Finish ();
		}

		/// <summary>
		/// Any menu item, the up button included, answers Canceled and drops whatever was typed but
		/// not saved.
		/// </summary>
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			SetResult (Result.Canceled);
			Finish ();
			return base.OnOptionsItemSelected (item);
		}
	}
}
