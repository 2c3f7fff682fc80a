/*
 * Builds a read-only view of the chosen member once in OnCreate and keeps the options menu in step
 * with ApplicationState.FavoritesIDRolodex. Each action handler shows the non-cancelable overlay
 * and saves one record naming the signed-in Person as its source and PersonChosen as its target.
 * It then reports the outcome in a toast and dismisses the overlay whether the save succeeded or
 * failed. Only favoriting and unfavoriting change local state: they edit the rolodex and call
 * InvalidateOptionsMenu, so OnPrepareOptionsMenu recomputes which of the two menu items shows.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Squareup.Picasso;

using Kinvey.Core;

using Caldalor.Core;

namespace Caldalor.Droid
{
	/// <summary>
	/// Another member's profile, from ApplicationState.PersonChosen. Its menu favorites or
	/// unfavorites them, writes to them, blocks them or flags them.
	/// </summary>
	[Activity (Label = "Profile", Icon = "@drawable/profile", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class ProfileActivity : Activity
	{
		ProgressDialog LoadingOverlay;
		/// <summary>
		/// Kept from the inflated menu so OnPrepareOptionsMenu can switch them; exactly one of the
		/// two is visible at a time.
		/// </summary>
		IMenuItem FavoriteAction, UnfavoriteAction;
		View FlagDialog;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.Profile);
			ActionBar.SetBackgroundDrawable (((ApplicationState)Application).ActionBarBackground);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (Resources.GetString (Resource.String.loading_string));
			LoadingOverlay.SetCancelable (false);

			Person member = ((ApplicationState)Application).PersonChosen;

			var picture = FindViewById<ImageView> (Resource.Id.profile_picture);
			var name = FindViewById<TextView> (Resource.Id.profile_info_Name);
			var identity = FindViewById<TextView> (Resource.Id.profile_answer_Identity);
			var lookingFor = FindViewById<TextView> (Resource.Id.profile_answer_LookingFor);
			var relationshipStatus = FindViewById<TextView> (Resource.Id.profile_answer_RelationshipStatus);
			var profileAnswers = FindViewById<TextView> (Resource.Id.profile_tweets);
			var whenYouSeeMe = FindViewById<TextView> (Resource.Id.profile_short_answers);

			// Always the full-size picture rather than the thumbnail; a null or empty address
			// shows the placeholder instead.
			if (!String.IsNullOrEmpty (member.GetDefaultPic (false))) {
				Picasso.With (this).Load (member.GetDefaultPic (false)).Into (picture);
			} else {
				picture.SetImageResource (Resource.Drawable.placeholder);
			}

			name.Text = member.GetNameAgeString ();
			identity.Text = UserHelpers.GetIdentityString (member);
			lookingFor.Text = UserHelpers.GetLookingForString (member);
			relationshipStatus.Text = member.RelationshipStatus.Description ().ToLower ();

			// Only the questions they answered: each question, then its answer.
			var answers = new StringBuilder ();
			// Trim drops the trailing blank lines, so two answers give "Q1\nA1\n\nQ2\nA2".
			foreach (string[] tweet in UserHelpers.GetTweetsAnswered (member).Values)
				answers.Append (tweet [0]).Append ("\n").Append (tweet [1]).Append ("\n\n");
			profileAnswers.Text = answers.ToString ().Trim ();

			var tips = new StringBuilder ();
			// A tip with a null or empty answer is skipped; every other tip becomes one line of
			// the tip's description, a space, then the answer.
			foreach (var tip in member.WhenYouSeeMe) {
				if (!String.IsNullOrEmpty (tip.Value))
					tips.Append (tip.Key.Description ()).Append (" ").Append (tip.Value).Append ("\n");
			}
			whenYouSeeMe.Text = tips.ToString ().Trim ();

			// The lightbox needs at least one picture to show.
			picture.Click += (sender, e) => {
				if (member.GetValidPicList ().Count > 0)
					StartActivity (new Intent (this, typeof(ProfileLightboxActivity)));
			};
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.ProfileMenu, menu);
			FavoriteAction = menu.FindItem (Resource.Id.profile_actions_favorite);
			UnfavoriteAction = menu.FindItem (Resource.Id.profile_actions_unfavorite);
			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnPrepareOptionsMenu (IMenu menu)
		{
			// Runs before the menu shows and again after each InvalidateOptionsMenu. It relies on
			// OnCreateOptionsMenu having already set both item fields.
			bool isFavorite = ((ApplicationState)Application).FavoritesIDRolodex.Contains (((ApplicationState)Application).PersonChosen.Id);
			FavoriteAction.SetVisible (!isFavorite);
			UnfavoriteAction.SetVisible (isFavorite);
			return base.OnPrepareOptionsMenu (menu);
		}

		/// <summary>
		/// Any other item, the up button included, goes back the way the member came.
		/// </summary>
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			case Resource.Id.profile_actions_favorite:
				AddFavorite ();
				return true;
			case Resource.Id.profile_actions_unfavorite:
				RemoveFavorite ();
				return true;
			case Resource.Id.profile_actions_message:
				((ApplicationState)Application).ParentActivityStack.Push (this);
				var intent = new Intent (this, typeof(ComposeMessageActivity));
				intent.PutExtra ("MESSAGE_TO", "INDIVIDUAL");
				StartActivity (intent);
				return true;
			case Resource.Id.profile_block:
				BlockMember ();
				return true;
			case Resource.Id.profile_flag:
				OpenFlagDialog ();
				return true;
			}
			// Every item not matched above leaves through NavigateUp and then still reaches the
			// base handler.
			AndroidService.NavigateUp (this, true);
			return base.OnOptionsItemSelected (item);
		}

		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			// Back takes the same way as up, so the parent stack stays paired.
			if (keyCode == Keycode.Back) {
				AndroidService.NavigateUp (this, true);
				return true;
			}
			return base.OnKeyDown (keyCode, e);
		}

		async void AddFavorite ()
		{
			LoadingOverlay.Show ();
			try {
				var favorite = new Favorite {
					From = new KinveyReference<Person> { Id = ((ApplicationState)Application).Person.Id },
					To = new KinveyReference<Person> { Id = ((ApplicationState)Application).PersonChosen.Id }
				};
				// The rolodex gains the id only after Save succeeds, so a failed save leaves the
				// menu showing Favorite.
				await favorite.Save ();
				((ApplicationState)Application).FavoritesIDRolodex.Add (((ApplicationState)Application).PersonChosen.Id);
				InvalidateOptionsMenu ();
				Toast.MakeText (this, Resources.GetString (Resource.String.favorite_added), ToastLength.Short).Show ();
			} catch {
				Toast.MakeText (this, Resources.GetString (Resource.String.error_message), ToastLength.Long).Show ();
			}
			LoadingOverlay.Dismiss ();
		}

		/// <summary>
		/// Every favorite of this member the signed-in person holds is archived.
		/// </summary>
		async void RemoveFavorite ()
		{
			LoadingOverlay.Show ();
			try {
				// Every not-archived favorite is fetched and only those pointing at this member
				// are archived, duplicates included. If one update fails, the loop stops, the
				// earlier ones stay archived and the rolodex keeps the id.
				foreach (var favorite in await ((ApplicationState)Application).Person.Favorites ()) {
					if (favorite.To.Id == ((ApplicationState)Application).PersonChosen.Id) {
						// Archive changes the record in memory; the following Update is what
						// stores it.
						favorite.Archive ();
						await favorite.Update ();
					}
				}
				((ApplicationState)Application).FavoritesIDRolodex.Remove (((ApplicationState)Application).PersonChosen.Id);
				InvalidateOptionsMenu ();
				Toast.MakeText (this, Resources.GetString (Resource.String.favorite_removed), ToastLength.Short).Show ();
			} catch {
				Toast.MakeText (this, Resources.GetString (Resource.String.error_message), ToastLength.Long).Show ();
			}
			LoadingOverlay.Dismiss ();
		}

		async void BlockMember ()
		{
			LoadingOverlay.Show ();
			try {
				var block = new Block {
					From = new KinveyReference<Person> { Id = ((ApplicationState)Application).Person.Id },
					Target = new KinveyReference<Person> { Id = ((ApplicationState)Application).PersonChosen.Id }
				};
				// No local state changes here. Person.GetPeopleConstraints reads the member's
				// not-archived Block records, so the blocked member is left out of later people
				// searches.
				await block.Save ();
				Toast.MakeText (this, Resources.GetString (Resource.String.member_blocked), ToastLength.Short).Show ();
			} catch {
				Toast.MakeText (this, Resources.GetString (Resource.String.error_message), ToastLength.Long).Show ();
			}
			LoadingOverlay.Dismiss ();
		}

		void OpenFlagDialog ()
		{
			// Kept so that SendFlag reads the reason typed in this dialog.
			FlagDialog = LayoutInflater.Inflate (Resource.Layout.FlagReason, null);

			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			builder.SetTitle (Resources.GetString (Resource.String.WhyAreYouFlaggingThisUser));
			builder.SetView (FlagDialog);
			builder.SetPositiveButton (Resource.String.Flag, SendFlag);
			builder.SetNegativeButton (Resource.String.cancel, CancelClicked);
			builder.Show ();
		}

		async void SendFlag (object sender, DialogClickEventArgs e)
		{
			// Read from the view that OpenFlagDialog kept; an empty reason is still sent.
			var reason = FlagDialog.FindViewById<EditText> (Resource.Id.flag_reason);

			LoadingOverlay.Show ();
			try {
				// From is stored as a plain id, while Target is a reference.
				var report = new AbuseReport {
					From = ((ApplicationState)Application).Person.Id,
					Target = new KinveyReference<Person> { Id = ((ApplicationState)Application).PersonChosen.Id },
					Reason = reason.Text
				};
				await report.Save ();
				Toast.MakeText (this, Resources.GetString (Resource.String.flag_sent), ToastLength.Short).Show ();
			} catch {
				Toast.MakeText (this, Resources.GetString (Resource.String.error_message), ToastLength.Long).Show ();
			}
			LoadingOverlay.Dismiss ();
		}

		/// <summary>
		/// Nothing to do beyond the dialog closing on its own.
		/// </summary>
		void CancelClicked (object sender, DialogClickEventArgs e)
		{
		}
	}
}
