using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;

namespace Caldalor.Droid
{
	/// <summary>
	/// Shows the picture whose file is named by the "image-path" extra. Save hands the bitmap back
	/// through ApplicationState.TempPhoto and answers Ok; discard answers Canceled.
	/// </summary>
	[Activity (Label = "CropImage", ScreenOrientation = ScreenOrientation.Portrait)]
	public class CropImage : Activity
	{
		Bitmap Picture;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.cropimage);
			ActionBar.Hide ();

			ImageView image = FindViewById<ImageView> (Resource.Id.image_crop_image);
			Button save = FindViewById<Button> (Resource.Id.save);
			Button discard = FindViewById<Button> (Resource.Id.discard);

			string path = Intent.GetStringExtra ("image-path");
			if (path != null)
				Picture = BitmapFactory.DecodeFile (path);

			// Nothing readable to show: the caller gets Canceled.
			if (Picture == null) {
				Toast.MakeText (this, Resources.GetString (Resource.String.image_error), ToastLength.Long).Show ();
				SetResult (Result.Canceled);
				Finish ();
				return;
			}

			image.SetImageBitmap (Picture);

			save.Click += (sender, e) => {
				((ApplicationState)Application).TempPhoto = Picture;
				SetResult (Result.Ok);
				Finish ();
			};

			discard.Click += (sender, e) => {
				SetResult (Result.Canceled);
				Finish ();
			};
		}
	}
}
