/*
 * Login page fragment hosted by DrawerMenuActivity. It inflates the sign-in form, signs in through
 * ApplicationState.InitSession, and on success stores the credentials and asks the drawer activity
 * to select item 1. The register button instead starts two chained non-cancelable dialogs, terms
 * then privacy. Each dialog is built on a thread-pool thread and shown through
 * Activity.RunOnUiThread. Only agreeing to both opens RegisterEmailActivity. The context field
 * serves the dialogs, spinner and toasts.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Caldalor.Core;
using System.Threading;

using Kinvey.Core;

namespace Caldalor.Droid
{
	public partial class SignInFragment : Android.App.Fragment
	{
		private Context context;
		ProgressDialog  LoadingOverlay  { get; set; }
		View view;
		EditText Username;
		EditText Password;


		public SignInFragment(Context c)
		{
			context = c;
		}

		public SignInFragment ()
		{
		}
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			view = inflater.Inflate(Resource.Layout.SignInPage, container, false);
			// Android recreates a fragment through the parameterless constructor; its context is then the activity.
			context = context ?? Activity;
			LoadingOverlay = new ProgressDialog (context);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetCancelable (false);
			var SubmitBtn = view.FindViewById<Button> (Resource.Id.SubmitLogIn);
			var RegisterBtn = view.FindViewById<Button> (Resource.Id.RegisterBtn);
			Username = view.FindViewById<EditText> (Resource.Id.LoginUserName);
			Password = view.FindViewById<EditText> (Resource.Id.LoginPassword);

			SubmitBtn.Click += LogIn;
			RegisterBtn.Click += CreateNewAccount;
			return view;
		}

		private void CreateNewAccount(object sender, EventArgs e)
		{
			// DisplayLegal queues another work item itself, so the dialog is built two thread-pool
			// hops away and is still shown on the UI thread.
			ThreadPool.QueueUserWorkItem (o => DisplayLegal ());
		}

		public void DisplayLegal(){
			System.Threading.ThreadPool.QueueUserWorkItem (o => {
				AlertDialog.Builder TermsBuilder = new AlertDialog.Builder(context);
				TermsBuilder.SetIconAttribute(Android.Resource.Attribute.AlertDialogIcon);
				TermsBuilder.SetTitle(Resource.String.agreetotos);
				TermsBuilder.SetMessage("Do you agree to the TOS?");
				// Any button dismisses the dialog. After viewing the terms in a browser, the user
				// must tap register again to continue.
				TermsBuilder.SetPositiveButton(Resource.String.yes, TermsAgree);
				TermsBuilder.SetNegativeButton(Resource.String.no, TermsDisagree);
				TermsBuilder.SetNeutralButton("View Terms", OpenTerms);
				TermsBuilder.SetCancelable(false);
				Activity.RunOnUiThread (() => {
					TermsBuilder.Create ();
					TermsBuilder.Show ();
				});

			});
		}

		private void TermsAgree(object sender, EventArgs e){
			System.Threading.ThreadPool.QueueUserWorkItem (o => {
				AlertDialog.Builder PrivacyBuilder = new AlertDialog.Builder(context);
				PrivacyBuilder.SetIconAttribute(Android.Resource.Attribute.AlertDialogIcon);
				PrivacyBuilder.SetTitle (Resource.String.agreetoprivacy);
				PrivacyBuilder.SetMessage("Do you agree to the Privacy Policy?");
				PrivacyBuilder.SetPositiveButton(Resource.String.yes, PrivacyAgree);
				// No reuses TermsDisagree. Yes leads to PrivacyAgree, the only path to
				// registration.
				PrivacyBuilder.SetNegativeButton(Resource.String.no, TermsDisagree);
				PrivacyBuilder.SetNeutralButton("View Policy", OpenPrivacy);
				PrivacyBuilder.SetCancelable(false);
				Activity.RunOnUiThread (() => {
					PrivacyBuilder.Create ();
					PrivacyBuilder.Show ();
				});
			});
		}

		private void PrivacyAgree(object sender, EventArgs e)
		{
			Intent registerPage = new Intent (context, typeof(RegisterEmailActivity));
			context.StartActivity (registerPage);
		}

		private void TermsDisagree(object sender, EventArgs e){
			// Do nothing, dialog already dismissed.
		}

		private void OpenTerms(object sender, EventArgs e){
			Android.Net.Uri uri = Android.Net.Uri.Parse ("http://app.example/terms-of-service");
			Intent intent = new Intent (Intent.ActionView, uri);
			this.StartActivity(intent);
		}

		private void OpenPrivacy(object sender, EventArgs e){
			Android.Net.Uri uri = Android.Net.Uri.Parse ("http://app.example/privacy-policy");
			Intent intent = new Intent (Intent.ActionView, uri);
			this.StartActivity(intent);
		}

		async void LogIn(object sender, EventArgs e)
		{
			// The name is lowercased for sign-in, and the credentials are stored as signed in.
			bool success = await (Activity.Application as ApplicationState).InitSession (Username.Text.ToLower (), Password.Text);
			// Only a true result stores credentials. False shows LogInFail, and an exception from
			// InitSession is not caught here.
			if (success) {
				KeychainService.StoreCredentials (Android.App.Application.Context, Username.Text.ToLower (), Password.Text);
				// The cast relies on the host activity being DrawerMenuActivity; otherwise the
				// SelectItem call throws.
				Activity.RunOnUiThread (delegate {
					LoadingOverlay.Dismiss ();
					(Activity as DrawerMenuActivity).SelectItem(1);
				});
			} else {
				Activity.RunOnUiThread (delegate {
					LoadingOverlay.Dismiss ();
					Toast.MakeText (context, Resources.GetString(Resource.String.LogInFail), ToastLength.Short).Show ();
				});
			}
		}
	}
}
