/*
 * Collects a first name, birthday and hide-age choice for the shared Person held by the
 * application state, and refills them from it when a first name is already stored. On Continue the
 * values are written into that Person and saved on a thread-pool thread behind a non-cancelable
 * spinner. Success opens the location step; failure dismisses the spinner and shows a toast,
 * leaving the member on this screen.
 */
using System;
using System.Threading;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Content.PM;

using Caldalor.Core;

namespace Caldalor.Droid
{
	/// <summary>
	/// Sign-up step 1 of 6: first name, birthday and whether the age is hidden. They are saved to
	/// the member's record before the location step opens.
	/// </summary>
	[Activity (Label="RegisterNameActivity", WindowSoftInputMode=SoftInput.AdjustPan, ScreenOrientation=ScreenOrientation.Portrait)]
	[MetaData ("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.RegisterEmailActivity")]
	public class RegisterNameActivity : Activity
	{
		private EditText FirstName;
		private DatePicker Birthday;
		private CheckBox HideAge;
		private ProgressDialog LoadingOverlay;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.RegisterName);
			ActionBar.Hide ();

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage(Resources.GetString(Resource.String.loading_overlay));
			LoadingOverlay.SetCancelable(false);

			LinearLayout register_progress = FindViewById<LinearLayout> (Resource.Id.register_name_progress);

			FirstName = FindViewById<EditText> (Resource.Id.register_name_name);
			Birthday = FindViewById<DatePicker> (Resource.Id.register_name_birthday);
			HideAge = FindViewById<CheckBox> (Resource.Id.register_name_hide_age_check);

			Button continue_button = FindViewById<Button> (Resource.Id.register_name_next_button);
			Button back_button = FindViewById<Button> (Resource.Id.register_name_back_button);

			continue_button.Click += Validate;
			back_button.Click += (sender, e) => {
				AndroidService.NavigateUp (this, false);
			};

			foreach (ImageView step in ImageService.DrawProgress (this, 1, 6))
				register_progress.AddView (step);

			// A member who comes back to this step finds what they gave before.
			Person person = ((ApplicationState)Application).Person;
			// The first name is the sign that this step was saved before; on a fresh Person the
			// picker keeps its own default date.
			if (!string.IsNullOrEmpty (person.FirstName)) {
				FirstName.Text = person.FirstName;
				Birthday.DateTime = person.Birthday;
				HideAge.Checked = person.HideAge;
			}
		}

		private void Validate (object sender, EventArgs e)
		{
			// The Person is written only after this check passes, so a rejected tap leaves the
			// stored values unchanged.
			if (string.IsNullOrEmpty (FirstName.Text)) {
				Toast.MakeText (this, Resources.GetString (Resource.String.NameIsTooShort), ToastLength.Long).Show ();
				return;
			}

			((ApplicationState)Application).Person.FirstName = FirstName.Text.Trim ();
			((ApplicationState)Application).Person.Birthday = Birthday.DateTime;
			((ApplicationState)Application).Person.HideAge = HideAge.Checked;

			// The overlay was made non-cancelable in OnCreate, so Continue cannot be tapped again
			// until one of the branches below dismisses it.
			LoadingOverlay.Show ();

			// Saved off the UI thread; the views are touched only back on it.
			ThreadPool.QueueUserWorkItem (async o => {
				// Any exception from Update is caught, so a failed save never escapes the worker
				// thread; the values already written to Person stay set, and a later tap saves
				// them again.
				try {
					await ((ApplicationState)Application).Person.Update ();
					RunOnUiThread (() => {
						LoadingOverlay.Dismiss ();
						Intent intent = new Intent (this, typeof(RegisterLocationActivity));
						StartActivity (intent);
					});
				} catch {
					RunOnUiThread (() => {
						LoadingOverlay.Dismiss ();
						Toast.MakeText (this, Resources.GetString (Resource.String.registration_error), ToastLength.Long).Show ();
					});
				}
			});
		}
	}
}
