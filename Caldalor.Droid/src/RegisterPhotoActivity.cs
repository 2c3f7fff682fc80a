using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;

using Caldalor.Core;

namespace Caldalor.Droid
{
	/// <summary>
	/// Sign-up step 4 of 6: the profile picture, taken with the camera or picked from the gallery,
	/// shown in CropImage and then saved as the member's picture. The member then lands on the
	/// events page, signed in.
	/// </summary>
	[Activity (Label = "RegisterPhotoActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData ("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.RegisterPreferencesActivity")]
	public class RegisterPhotoActivity : Activity
	{
		const int CAMERA_REQUEST = 0;
		const int PICK_IMAGE = 1000;
		const int CROP_IMAGE = 666;

		ProgressDialog LoadingOverlay;
		Java.IO.File _picture_taken;
		string PicturePath;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.RegisterPhoto);
			ActionBar.Hide ();

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (Resources.GetString (Resource.String.saving_profile));
			LoadingOverlay.SetCancelable (false);

			LinearLayout register_progress = FindViewById<LinearLayout> (Resource.Id.register_photo_progress);
			Button camera_button = FindViewById<Button> (Resource.Id.register_photo_take);
			Button gallery_button = FindViewById<Button> (Resource.Id.register_photo_choose);
			Button back_button = FindViewById<Button> (Resource.Id.register_photo_back_button);

			foreach (ImageView step in ImageService.DrawProgress (this, 4, 6))
				register_progress.AddView (step);

			camera_button.Click += TakePicture;
			gallery_button.Click += PickPicture;
			back_button.Click += (sender, e) => {
				AndroidService.NavigateUp (this, false);
			};
		}

		void TakePicture (object sender, EventArgs e)
		{
			var intent = new Intent (MediaStore.ActionImageCapture);
			// A new file for each shot; the field keeps it for OnActivityResult.
			_picture_taken = new Java.IO.File (((ApplicationState)Application).PhotoDir, String.Format ("WM_photo_{0}.jpg", Guid.NewGuid ()));
			intent.PutExtra (MediaStore.ExtraOutput, Android.Net.Uri.FromFile (_picture_taken));
			StartActivityForResult (intent, CAMERA_REQUEST);
		}

		void PickPicture (object sender, EventArgs e)
		{
			var intent = new Intent ();
			intent.SetType ("image/*");
			intent.SetAction (Intent.ActionPick);
			StartActivityForResult (Intent.CreateChooser (intent, "Select Picture"), PICK_IMAGE);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			if (resultCode == Result.Canceled)
				return;

			switch (requestCode) {
			case CAMERA_REQUEST:
				PicturePath = _picture_taken.Path;
				OpenImageCrop ();
				break;
			case PICK_IMAGE:
				var path = GetPathToImage (data.Data);
				if (path == null) {
					Toast.MakeText (this, Resources.GetString (Resource.String.pickImage_error), ToastLength.Long).Show ();
				} else {
					PicturePath = path;
					OpenImageCrop ();
				}
				break;
			case CROP_IMAGE:
				// The crop screen hands its bitmap back through TempPhoto.
				SavePicture (((ApplicationState)Application).TempPhoto);
				break;
			}
		}

		void OpenImageCrop ()
		{
			Intent intent = new Intent (this, typeof(CropImage));
			intent.PutExtra ("image-path", PicturePath);
			StartActivityForResult (intent, CROP_IMAGE);
		}

		void SavePicture (Bitmap picture)
		{
			LoadingOverlay.Show ();

			ThreadPool.QueueUserWorkItem (async o => {
				try {
					await UserHelpers.UpdateProfilePicture (((ApplicationState)Application).Person, picture, Application);
					RunOnUiThread (GoToEvents);
				} catch {
					RunOnUiThread (() => {
						LoadingOverlay.Dismiss ();
						Toast.MakeText (this, Resources.GetString (Resource.String.image_error), ToastLength.Long).Show ();
					});
				}
			});
		}

		/// <summary>
		/// The member stays signed in, as after a sign-in, and the drawer opens afresh on the
		/// events page (page 1).
		/// </summary>
		void GoToEvents ()
		{
			LoadingOverlay.Dismiss ();

			Person person = ((ApplicationState)Application).Person;
			KeychainService.StoreCredentials (Android.App.Application.Context, person.Username, person.Password);
			((ApplicationState)Application).PageSaver = 1;

			// The drawer is single-task and still shows the sign-in page, so the task is started
			// over for it to be created on the saved page.
			Intent intent = new Intent (this, typeof(DrawerMenuActivity));
			intent.AddFlags (ActivityFlags.ClearTask | ActivityFlags.NewTask);
			StartActivity (intent);
		}

		string GetPathToImage (Android.Net.Uri uri)
		{
			string doc_id = null;
			var p = new string[] { "_data" };

			using (CursorLoader cl = new CursorLoader (this, uri, p, null, null, null)) {
				ICursor cursor = (ICursor)cl.LoadInBackground ();
				if (cursor != null) {
					var column_index = cursor.GetColumnIndexOrThrow ("_data");
					cursor.MoveToFirst ();
					doc_id = cursor.GetString (column_index);
					cursor.Close ();
				}
			}
			return doc_id;
		}
	}
}
