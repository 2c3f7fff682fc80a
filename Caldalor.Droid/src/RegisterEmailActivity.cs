/*
 * Registration step that takes an email and password, checks them, creates a Person with default
 * preferences, and moves on to RegisterNameActivity. When a Person already exists in application
 * state, the email is shown locked and Continue skips straight to the name step. Leaving through
 * the back button or hardware back first deletes any account this screen created.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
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
	[Activity (Label="RegisterEmailActivity",WindowSoftInputMode=SoftInput.AdjustPan, ScreenOrientation=ScreenOrientation.Portrait)]
	[MetaData ("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class RegisterEmailActivity : Activity
	{
		private EditText Email;
		private EditText Password;
		private EditText PasswordConf;
		private EditText HeardAbout;
		private ProgressDialog LoadingOverlay;
		/// <summary>
		/// Assigned before the register call, so it is non-null even when registration throws, and
		/// NavigateUp then destroys it.
		/// </summary>
		private Person NewUser;


		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.RegisterEmail);
			ActionBar.Hide ();

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage(Resources.GetString(Resource.String.loading_overlay));
			LoadingOverlay.SetCancelable(false);

			LinearLayout register_progress = FindViewById<LinearLayout> (Resource.Id.register_progress);

			Email = FindViewById<EditText> (Resource.Id.email);
			Password = FindViewById<EditText> (Resource.Id.password);
			PasswordConf = FindViewById<EditText> (Resource.Id.password_conf); 
			HeardAbout = FindViewById<EditText> (Resource.Id.heard_about);

			Button continue_button = FindViewById<Button> (Resource.Id.continue_button);
			Button back_button = FindViewById<Button> (Resource.Id.back_button);

			continue_button.Click += Validate;
			back_button.Click += NavigateUp;

			var progressSteps = ImageService.DrawProgress (this, 0, 6);
			foreach (ImageView step in progressSteps)
				register_progress.AddView (step);
		
			// A returning user sees the stored email, which cannot be edited, and their earlier
			// answer.
			if (((ApplicationState) Application).Person != null) {
				Email.Text = ((ApplicationState)Application).Person.Email;
				Email.Enabled = false;
				HeardAbout.Text = ((ApplicationState)Application).Person.HeardAbout;
			}

		}

		private async void NavigateUp (object sender, EventArgs e)
		{
			// Delete if already submitted
			if (NewUser != null)
				await NewUser.Destroy ();
			AndroidService.NavigateUp (this,false);
		}	

		private void Validate (object sender, EventArgs e)
		{
			if (((ApplicationState)Application).Person != null) { // WORKAROUND: Register Email + Back + Register Name
				Intent act2 = new Intent (this, typeof(RegisterNameActivity));
				StartActivity (act2);
				return;
			}

			RunOnUiThread(() => LoadingOverlay.Show());

				// The checks run in this order: matching passwords, an email pattern that must
				// match the whole lowercased text, then a non-empty password. Two empty passwords
				// pass the first check and fail the third.
				var isEmail = Regex.IsMatch(Email.Text.ToLower(),@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z");

				if (Password.Text != PasswordConf.Text) {
					LoadingOverlay.Dismiss ();
					Toast.MakeText (this,this.Resources.GetString(Resource.String.asserts_match), ToastLength.Long).Show();

				} else if(!isEmail){
					Toast.MakeText (this,this.Resources.GetString(Resource.String.valid_email), ToastLength.Long).Show();
					LoadingOverlay.Dismiss();
				} else if(string.IsNullOrEmpty(Password.Text)){
					Toast.MakeText (this,this.Resources.GetString(Resource.String.password_blank), ToastLength.Long).Show();
					LoadingOverlay.Dismiss();
				} else {
					ThreadPool.QueueUserWorkItem (async o => {
						try {
							// Email and username are both the lowercased email. Default
							// preferences set an age range of 18 to 60, distances of 50 and an
							// empty event-type filter.
							NewUser = new Person {
								Email = Email.Text.ToLower (),
								Username = Email.Text.ToLower (),
								Password = Password.Text,
								HeardAbout = HeardAbout.Text,
								PhotosOnly = true,
								useLocation = true,
								agePrefLow = 18,
								agePrefHigh = 60,
								peopleDistance = 50,
								peopleByNearest = true,
								eventsByPopularity = true,
								eventDistance = 50,
								eventTypeFilter = new Dictionary<EventType, bool>()
							};
							// Any exception here is caught, and the spinner and failure toast are
							// then handled on the UI thread.
							await ((ApplicationState)Application).RegisterAndInitSession (NewUser);
		
							// Did we sign successfully?
							RunOnUiThread(GoToRegisterName);
						}catch(Exception err){
							RunOnUiThread(() => {
								LoadingOverlay.Dismiss();
								Console.WriteLine("[REGISTER EMAIL] ERROR: " + err);
								Toast.MakeText(this,this.Resources.GetString(Resource.String.registration_failed), ToastLength.Long).Show();
							});
						}
					});
				}

		}
		public override bool OnKeyUp (Keycode keyCode, KeyEvent e)
		{
			// Intercepted HW back button
			switch(keyCode)
			{
			case Keycode.Back:
				// The same as the back button: an abandoned account is deleted first.
				NavigateUp(this, EventArgs.Empty);
				return true;	
			}

			return base.OnKeyUp(keyCode, e);
		}

		private void GoToRegisterName ()
		{
			Intent act2 = new Intent (this, typeof(RegisterNameActivity));
			StartActivity (act2);
			
			// The spinner is dismissed only after the next activity has been started.
			LoadingOverlay.Dismiss ();
		}
	}
}
