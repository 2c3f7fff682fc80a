/*
 * Lets the user arrange four profile picture slots (one large, three small): they are filled from
 * the stored person's picture references, rearranged by long-press drag and drop, and replaced
 * through the camera or gallery followed by a crop screen. Each slot's Tag records its state as a
 * download URL, "null" for the placeholder avatar, or "new_image" for a cropped bitmap that has
 * not been saved yet. Choosing the camera or the gallery leads to the crop activity under request
 * 666, whose bitmap is read from ApplicationState.TempPhoto and also passed to
 * UserHelpers.UpdateProfilePicture at once. Save reads every slot's drawing cache, uploads PNGs
 * through the Kinvey file service, rewrites the person's picture references and updates the
 * person, restoring the old references if any step throws.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Provider;
using Android.Graphics;
using Android.Content.PM;
using Android.Util;
using Caldalor.Core;
using Squareup.Picasso;
using Android.Database;
using System.IO;
using Kinvey.Core;
using System.Linq;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;

namespace Caldalor.Droid
{
	/// <summary>
	/// The activity is locked to portrait, and the meta-data names the drawer menu activity as the
	/// parent for up navigation.
	/// </summary>
	[Activity (Label = "Profile", Icon = "@drawable/profile", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value="caldalor.droid.DrawerMenuActivity")]			

	public class EditProfilePicturesActivity : Activity
	{
		RelativeLayout RelativeLayoutContainer;
		/// <summary>
		/// Pic0 is the large slot, and its picture becomes the default picture when saved.
		/// </summary>
		ImageView Pic0, Pic1, Pic2, Pic3;
		/// <summary>
		/// Index order here is slot order everywhere: layout, loading, saving, and which slot
		/// counts as first.
		/// </summary>
		ImageView[] ImagesArray;
		ProgressBar[] ProgressSpinners;
		/// <summary>
		/// Holds the last slot that was tapped or long-pressed, so it is the crop target in
		/// OnActivityResult and the drag source in DragHandler.
		/// </summary>
		ImageView SelectedImage;
		ProgressDialog LoadingOverlay;
		/// <summary>
		/// Holds the camera's output file between TakeAPicture and the request-0 result.
		/// </summary>
		Java.IO.File _picture_taken;
		/// <summary>
		/// Holds the image file path handed to the crop activity as "image-path".
		/// </summary>
		String PicturePath;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.EditProfilePictures);
			this.ActionBar.SetBackgroundDrawable (((ApplicationState)this.Application).ActionBarBackground);
			this.ActionBar.SetDisplayHomeAsUpEnabled(true);
			this.ActionBar.SetHomeButtonEnabled(true);

			//===Initialize the loading overlay===
			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (this.Resources.GetString (Resource.String.saving_profile));
			LoadingOverlay.SetCancelable (false);

			RelativeLayoutContainer = FindViewById<RelativeLayout> (Resource.Id.relativelayout_container);

			Pic0 = FindViewById<ImageView> (Resource.Id.profile_pic_0);
			Pic1 = FindViewById<ImageView> (Resource.Id.profile_pic_1);
			Pic2 = FindViewById<ImageView> (Resource.Id.profile_pic_2);
			Pic3 = FindViewById<ImageView> (Resource.Id.profile_pic_3);

			var Save = FindViewById<Button> (Resource.Id.save);
			Save.Click += SaveImages;

			ImagesArray = new ImageView[]{ Pic0, Pic1, Pic2, Pic3 };
			ProgressSpinners = new ProgressBar[]{ new ProgressBar (this) { Indeterminate = true }, new ProgressBar (this) { Indeterminate = true }, new ProgressBar (this) { Indeterminate = true }, new ProgressBar (this) { Indeterminate = true } };

			foreach (ImageView iv in ImagesArray) {
				iv.Click += OpenPictureOptions;
				iv.LongClick += HandleTouch;
				iv.Drag += DragHandler;
				iv.Enabled = true;
				// The drawing cache has to be enabled because SaveImages and SwapImages read slot
				// bitmaps from it rather than from the source images.
				iv.DrawingCacheEnabled = true;
			}

			// Posted work runs after the container has been measured, so Width is non-zero; the
			// queue runs LayoutImages before GetProfilePics.
			RelativeLayoutContainer.Post(LayoutImages);
			RelativeLayoutContainer.Post(GetProfilePics);
		}

		async void SaveImages(object sender, EventArgs e){

			// What the save changes on the member is put back if it fails.
			var person = ((ApplicationState)this.Application).Person;
			// Cloning the array keeps the old entries, because the loop below overwrites slots of
			// the live array in place.
			var oldPictures = (KinveyFileReference[])person.ProfilePictures.Clone ();
			var oldPicture = person.Picture;
			var oldThumb = person.PictureThumb;

			try {
				LoadingOverlay.Show ();
				var newPP = "";
				var newThumb = "";

				byte[] defPPdata = null;
				byte[] defThumbData = null;

				var fs = KinveyFactory.GetFileService ();
				var c = 0;

				foreach(ImageView img in ImagesArray){

					// Slots with a "null" tag are not uploaded and do not advance c, so later
					// pictures are written into earlier entries. For example, tags [url, null,
					// url, url] store slot 0 in entry 0, slot 2 in entry 1 and slot 3 in entry 2.
					if (img.Tag.ToString () == "null") {
						((ApplicationState)this.Application).Person.ProfilePictures [c] = null;
					} else {
						
						// The true argument asks for the high-quality cache. Both a URL slot and a
						// "new_image" slot are saved from what is currently drawn.
						var bmp = img.GetDrawingCache (true);

						byte[] bytes;
						byte[] thumbbytes;

						using (var stream = new System.IO.MemoryStream ()) {
							bmp.Compress (Bitmap.CompressFormat.Png, 0, stream);
							bytes = stream.ToArray ();
							thumbbytes = stream.ToArray ();
						}

						newPP = await fs.Upload("png", KinveyFileAccess.PUBLIC, bytes);
						newThumb = await fs.Upload("png", KinveyFileAccess.PUBLIC, bytes);

						// c is still 0 only before the first non-empty slot is stored, so the
						// first non-empty slot supplies the default picture and thumbnail, even
						// when slot 0 is empty.
						if (c == 0 && img.Tag.ToString () != "null") {
							defPPdata = bytes;
							defThumbData = thumbbytes;
						}

						newPP = await fs.Upload("png", KinveyFileAccess.PUBLIC, bytes);
						((ApplicationState)this.Application).Person.ProfilePictures [c] = new KinveyFileReference{ Id = newPP };
						c++;
					}

				}
				// The pictures after an empty slot moved forward, so the entries after the last one are emptied.
				for (; c < ((ApplicationState)this.Application).Person.ProfilePictures.Length; c++) {
					((ApplicationState)this.Application).Person.ProfilePictures [c] = null;
				}

				// When every slot is empty, no default data is set, and Picture and PictureThumb
				// are cleared.
				if (defPPdata != null && defThumbData != null) {
					newPP = await fs.Upload ("png", KinveyFileAccess.PUBLIC, defPPdata);
					newThumb = await fs.Upload ("png", KinveyFileAccess.PUBLIC, defThumbData);
					((ApplicationState)this.Application).Person.Picture = new KinveyFileReference{ Id = newPP };
					((ApplicationState)this.Application).Person.PictureThumb = new KinveyFileReference{ Id = newThumb };
				} else {
					((ApplicationState)this.Application).Person.Picture = null;
					((ApplicationState)this.Application).Person.PictureThumb = null;
				}

				// The local person references are changed before this update, so a failure here is
				// rolled back by the catch block.
				await ((ApplicationState)this.Application).Person.Update ();

				((ApplicationState)this.Application).ProfilePicture.Recycle ();
				((ApplicationState)this.Application).ProfilePicture = null;

				// The app-wide bitmap follows slot 0 only. It falls back to the dark person icon
				// when that slot is empty, even if a later slot holds a picture.
				if (ImagesArray [0].Tag.ToString () != "null") {
					((ApplicationState)this.Application).ProfilePicture = Bitmap.CreateBitmap (ImagesArray [0].GetDrawingCache (false));
				} else {
					((ApplicationState)this.Application).ProfilePicture = BitmapFactory.DecodeResource (Resources, Resource.Drawable.ic_person_dark);
				}

				await ((ApplicationState)this.Application).FlashUser ();
				LoadingOverlay.Dismiss ();

				this.SetResult (Result.Ok);
				AndroidService.NavigateUp (this, false);
			} catch (Exception ex) {
				// If any upload, update or refresh throws, the references are restored and the
				// activity still navigates up, with a Canceled result.
				Console.WriteLine ("error: " + ex);
				person.ProfilePictures = oldPictures;
				person.Picture = oldPicture;
				person.PictureThumb = oldThumb;
				LoadingOverlay.Dismiss ();
				Toast.MakeText (this, this.Resources.GetString (Resource.String.image_error), ToastLength.Long).Show ();
				this.SetResult (Result.Canceled);
				AndroidService.NavigateUp (this, false);
			}

		}

		void LayoutImages ()
		{

			// The large slot spans the container's width, and its height is that width minus twice
			// the left padding. For example, 1080 wide with 30 padding gives 1080 by 1020.
			RelativeLayout.LayoutParams bigParams = new RelativeLayout.LayoutParams (RelativeLayoutContainer.LayoutParameters);
			bigParams.Width = RelativeLayoutContainer.Width;
			bigParams.Height = RelativeLayoutContainer.Width - RelativeLayoutContainer.PaddingLeft * 2;
			bigParams.TopMargin = 15;

			// The small slots use a third of Pic0's width at the time this runs, minus 15. A
			// 1080-pixel Pic0 gives 345-pixel squares.
			var widthheight = Pic0.Width / 3 - 15;
			RelativeLayout.LayoutParams half1Params = new RelativeLayout.LayoutParams (RelativeLayoutContainer.LayoutParameters);
			half1Params.Width = widthheight;
			half1Params.Height = widthheight;
			half1Params.LeftMargin = 10;
			half1Params.TopMargin = 15;
			// The small slots form a row under the large one, with each placed to the right of the
			// previous slot.
			half1Params.AddRule( LayoutRules.Below, Resource.Id.profile_pic_0);

			RelativeLayout.LayoutParams half2Params = new RelativeLayout.LayoutParams (RelativeLayoutContainer.LayoutParameters);
			half2Params.Width = widthheight;
			half2Params.Height = widthheight;
			half2Params.LeftMargin = 10;
			half2Params.TopMargin = 15;
			half2Params.AddRule (LayoutRules.Below,Resource.Id.profile_pic_0);
			half2Params.AddRule (LayoutRules.RightOf, Resource.Id.profile_pic_1);

			RelativeLayout.LayoutParams half3Params = new RelativeLayout.LayoutParams (RelativeLayoutContainer.LayoutParameters);
			half3Params.Width = widthheight;
			half3Params.Height = widthheight;
			half3Params.LeftMargin = 10;
			half3Params.TopMargin = 15;
			half3Params.AddRule (LayoutRules.Below,Resource.Id.profile_pic_0);
			half3Params.AddRule (LayoutRules.RightOf, Resource.Id.profile_pic_2);

			var ps = new RelativeLayout.LayoutParams[] { bigParams, half1Params, half2Params, half3Params };

			for (int i = 0; i < ps.Length; i++) {
				ImagesArray [i].LayoutParameters = ps [i];
				// Each spinner shares the same LayoutParams object as its image, so both occupy
				// the same rules and size.
				ProgressSpinners [i].LayoutParameters = ImagesArray [i].LayoutParameters;
			}

			RelativeLayoutContainer.Invalidate ();
		}

		void GetProfilePics(){

			var i = 0;

			foreach (var picture in ((ApplicationState)this.Application).Person.ProfilePictures) {

				// When the person has a default picture, slot 0 shows it, and the first entry of
				// ProfilePictures is passed over without being drawn.
				if (i == 0 && !String.IsNullOrEmpty (((ApplicationState)this.Application).Person.GetDefaultPic (false))) {

					Picasso.With (this).Load (((ApplicationState)this.Application).Person.GetDefaultPic (false)).Into (Pic0);

					Pic0.Tag = ((ApplicationState)this.Application).Person.GetDefaultPic (false);

					i = i + 1;

				} else {

					// An entry that is missing or has no download URL shows the placeholder avatar
					// and is tagged "null", which SaveImages treats as empty.
					if (picture == null || picture.DownloadUrl == null) {
						ImagesArray [i].SetImageResource (Resource.Drawable.system_default_avatar);
						ImagesArray[i].Tag = "null";
					} else {
						Picasso.With (this).Load (picture.DownloadUrl).Into (ImagesArray [i], StopSpinnerForImage (i));
						ImagesArray[i].Tag = picture.DownloadUrl;
					}

					// The index stops at 3, so any entries beyond the four slots are loaded into
					// the last slot in turn.
					if (i != 3) {
						i = i + 1;
					}

				}

			}

		}

		/// <summary>
		/// This runs while the Into call's arguments are being built, before the load starts. It
		/// hides the spinner, cancels whatever request that view already had, and returns null, so
		/// Into gets no callback.
		/// </summary>
		Squareup.Picasso.ICallback StopSpinnerForImage(int indx){
			ProgressSpinners [indx].Visibility = ViewStates.Gone;
			Picasso.With (this).CancelRequest (ImagesArray [indx]);
			return null;
		}


		void HandleTouch (object sender, View.LongClickEventArgs e)
		{
			// Records the drag source, because the drop event is delivered to the target view.
			SelectedImage = (ImageView)sender;
			((ImageView)sender).StartDrag(null, new MyShadowBuilder((ImageView)sender), null, 0);
		}

		void DragHandler (object sender, View.DragEventArgs e)
		{

			switch (e.Event.Action)
			{

			// Returning handled on Started is what makes the view keep receiving the later events
			// of this drag, including Drop.
			case DragAction.Started:
				e.Handled = true;
				break;

			case DragAction.Drop:
				// The sender is the view under the drop, and SelectedImage is the view the drag
				// began on.
				SwapImages ((ImageView)sender, SelectedImage);
				e.Handled = true;
				break;

			case DragAction.Ended:
			case DragAction.Exited:
				e.Handled = true;
				break;
			}
		}

		void SwapImages (ImageView dropZoneImg, ImageView dragImg)
		{

			// Tags are captured before either view changes, because each branch overwrites both
			// tags.
			var toBecomeDropZone = dropZoneImg.Tag.ToString ();
			var toBecomeDragable = dragImg.Tag.ToString ();

			// A "new_image" slot has no URL to reload from. Its bitmap is therefore copied out of
			// the drawing cache, and only the other side is loaded through Picasso; an empty slot
			// moves over as the placeholder avatar.
			if (dropZoneImg.Tag.ToString () == "new_image") {
				// This bitmap copy has to be taken before dropZoneImg is redrawn, since its cache
				// reflects whatever is currently shown.
				var dropped = Bitmap.CreateBitmap (dropZoneImg.GetDrawingCache (false));
				if (toBecomeDragable == "new_image")
					dropZoneImg.SetImageBitmap (Bitmap.CreateBitmap (dragImg.GetDrawingCache (false)));
				else if (toBecomeDragable != "null")
					Picasso.With (this).Load (toBecomeDragable).Into (dropZoneImg);
				else
					dropZoneImg.SetImageResource (Resource.Drawable.system_default_avatar);
				dragImg.SetImageBitmap (dropped);
				dragImg.Tag = "new_image";
				dropZoneImg.Tag = toBecomeDragable;
				return;
			}

			// When the dragged slot holds the unsaved crop, its bitmap moves to the drop zone, and
			// the drop zone's URL or placeholder moves back to the dragged slot.
			if (dragImg.Tag.ToString () == "new_image") {
				dropZoneImg.SetImageBitmap (Bitmap.CreateBitmap (dragImg.GetDrawingCache (false)));
				if (toBecomeDropZone != "null")
					Picasso.With(this).Load (toBecomeDropZone).Into (dragImg);
				else
					dragImg.SetImageResource (Resource.Drawable.system_default_avatar);
				dropZoneImg.Tag = "new_image";
				dragImg.Tag = toBecomeDropZone;
				return;
			}

			// In this case both slots hold URLs or placeholders, so each is reloaded from the
			// other's captured tag.
			if (toBecomeDropZone != "null") {
				Picasso.With (this).Load (toBecomeDropZone).Into (dragImg);
				dragImg.Tag = toBecomeDropZone;
			} else {
				
				dragImg.SetImageResource (Resource.Drawable.system_default_avatar);
				dragImg.Tag = "null";
			}

			if (toBecomeDragable != "null") {
				Picasso.With (this).Load (toBecomeDragable).Into (dropZoneImg);
				dropZoneImg.Tag = toBecomeDragable;
			} else {

				dropZoneImg.SetImageResource (Resource.Drawable.system_default_avatar);
				dropZoneImg.Tag = "null";
			}

			// Only this branch re-runs the layout; the two branches that involve "new_image"
			// return before reaching it.
			LayoutImages ();

		}

		void OpenPictureOptions(object sender, EventArgs eventArgs)
		{
			SelectedImage = (ImageView)sender;

			AlertDialog.Builder alert = new AlertDialog.Builder(this,AlertDialog.ThemeHoloLight);
			alert.SetTitle(this.Resources.GetString(Resource.String.select_an_option));
			// The item index from the option array picks the action in TakeAPicture.
			alert.SetItems(Resource.Array.select_image_options, TakeAPicture);
			alert.Create();
			alert.Show();

		}

		void TakeAPicture(object sender, DialogClickEventArgs dialogClickEventArgs)
		{
			// Index 0 opens the camera, index 1 opens a gallery chooser, and index 2 clears the
			// selected slot back to the placeholder.
			if(dialogClickEventArgs.Which == 0)
			{
				var intent = new Intent (MediaStore.ActionImageCapture);
				// A GUID file name gives every capture its own file in PhotoDir, so earlier photos
				// are not overwritten.
				_picture_taken = new Java.IO.File(((ApplicationState)this.Application).PhotoDir, String.Format("WM_photo_{0}.jpg", Guid.NewGuid()));
				intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(_picture_taken));
				this.StartActivityForResult(intent, 0);
			}else if(dialogClickEventArgs.Which == 1){
				var imgintent = new Intent();
				imgintent.SetType("image/*");
				imgintent.SetAction(Intent.ActionPick);
				StartActivityForResult(Intent.CreateChooser(imgintent, "Select Picture"), 1000);
			}else if(dialogClickEventArgs.Which == 2){
				SelectedImage.Tag = "null";
				Console.WriteLine ("SET SELECTED TO NULL");
				SelectedImage.SetImageResource (Resource.Drawable.system_default_avatar);
				SelectedImage.Invalidate ();
			}
		}

		public override void OnLowMemory ()
		{
			base.OnLowMemory ();
			Console.WriteLine ("LOW MEM PROFILE FRAG");
		}

		protected override void OnActivityResult (int requestCode, Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			// Any result other than Canceled is processed; a failure in any case dismisses the
			// overlay if it is showing and shows a toast.
			if (resultCode != Android.App.Result.Canceled) {
				try {
					switch (requestCode) {
					case 0:
						// The broadcast asks the media scanner to index the new photo file.
						Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
						Android.Net.Uri contentUri = Android.Net.Uri.FromFile(_picture_taken);
						mediaScanIntent.SetData(contentUri);
						this.SendBroadcast(mediaScanIntent);
						// The photo is decoded and resized only to check that it reads.
						// PicturePath is updated only when the result is not null, and the bitmap
						// is disposed at once.
						using (Bitmap imageBitmap = ImageService.ResizeBitmap (BitmapFactory.DecodeFile (_picture_taken.Path), SelectedImage.Width, SelectedImage.Height)) {
							if (imageBitmap != null) {
								PicturePath = _picture_taken.Path;
							}
						}
						OpenImageCrop ();
						break;
					case 1000:
						Android.Net.Uri uri = data.Data;
						var path = GetPathToImage (uri);
						// If no file path can be resolved, a toast is shown and no crop screen opens.
						if (path == null) {
							Toast.MakeText (this, this.Resources.GetString (Resource.String.image_set_problem), ToastLength.Long).Show ();
						} else {
							PicturePath = path;
							OpenImageCrop ();
						}
						break;
					case 666:
						// The crop result is taken from the application state, not from the
						// returned intent.
						var img = ((ApplicationState)this.Application).TempPhoto;
						SelectedImage.SetImageBitmap (img);
						SelectedImage.Tag = "new_image";
						// The cropped image is uploaded at once as the profile picture through
						// UserHelpers, separately from the Save button.
						ChangePhoto (ImageService.ResizeBitmap (img, SelectedImage.Width, SelectedImage.Height));
						SelectedImage.Invalidate ();
						break;
					}
				} catch (Exception ex) {
					if (LoadingOverlay.IsShowing) {
						LoadingOverlay.Dismiss ();
					}
					Console.WriteLine (ex);
					Toast.MakeText (this, Resource.String.image_error, ToastLength.Long).Show ();
				}
			}
		}

		void OpenImageCrop ()
		{
			Intent intent = new Intent (this, typeof (CropImage));
			intent.PutExtra ("image-path", PicturePath);
			intent.PutExtra ("scale", false);
			intent.PutExtra ("return-data", true);
			this.StartActivityForResult (intent, 666);
		}

		async void ChangePhoto (Bitmap bmp)
		{
			Console.WriteLine ("change photo start");
			LoadingOverlay.Show ();

			try {
				// Any exception from the upload is caught and shown as a toast, so the overlay is
				// still dismissed below.
				await UserHelpers.UpdateProfilePicture (((ApplicationState)this.Application).Person, bmp, this.Application);
			} catch {
				Toast.MakeText (this,this.Resources.GetString (Resource.String.image_error), ToastLength.Long).Show ();
			}

			Console.WriteLine ("end change photo");

			LoadingOverlay.Dismiss ();
		}

		string GetPathToImage(Android.Net.Uri uri) {
			string doc_id = null;
			// The query asks only for the "_data" column, which holds the file path for
			// media-store content URIs.
			var p = new string[] { "_data" };
			
			using (CursorLoader cl = new CursorLoader (this, uri, p, null, null, null)) {
				// LoadInBackground runs the query on the calling thread. A null cursor leaves the
				// result as null, which the caller reports with a toast.
				ICursor cursor = (ICursor)cl.LoadInBackground ();
				if (cursor != null) {
					try {
						var column_index = cursor.GetColumnIndexOrThrow ("_data");
						cursor.MoveToFirst ();
						doc_id = cursor.GetString (column_index);
					} finally {
						cursor.Close ();
					}
				}
				cl.Dispose ();
			}
			return doc_id;
		}

		public override bool OnKeyDown (Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
		{
			if (keyCode == Keycode.Back) {
				SetResult (Android.App.Result.Canceled);
				// Back sets a Canceled result, unlike Save, which passes false to NavigateUp after
				// its update.
				AndroidService.NavigateUp (this, true);
				return true;
			} else {
				return base.OnKeyDown (keyCode, e);
			}
		}


		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Every options item, including the home button, ends the screen with a Canceled
			// result.
			SetResult (Android.App.Result.Canceled);
			AndroidService.NavigateUp (this, true);
			return base.OnOptionsItemSelected (item);
		}

	}

	class MyShadowBuilder : View.DragShadowBuilder
	{
		private const int centerOffset = 52;

		private int width;
		private int height;

		public MyShadowBuilder (View baseView) : base(baseView)
		{
		}

		public override void OnProvideShadowMetrics(Android.Graphics.Point shadowSize, Android.Graphics.Point shadowTouchPoint)
		{
			width = View.Width;
			height = View.Height;

			// The shadow is twice the view's size in each direction. The touch point sits at 1.5
			// times the width minus 52, and half the height plus 52.
			shadowSize.Set(width * 2, height * 2);
			shadowTouchPoint.Set(width + (width / 2) - centerOffset, (height / 2) + centerOffset);
		}

		public override void OnDrawShadow(Canvas canvas)
		{
			// This is the same point that was set as the touch point, recomputed from the stored
			// width and height, because OnProvideShadowMetrics runs before drawing.
			float x = width + width / 2 - centerOffset;
			float y = height / 2 + centerOffset;

			Color color = Color.White;

			Paint paint = new Paint { Color = color, AntiAlias = true };

			canvas.DrawCircle(x, y, 3, paint);

			// Rings start at radius 70 and grow by 20 while they stay left of the canvas edge. For
			// a 300-pixel view, the canvas is 600 wide and x is 398, so radii 70 through 190 give
			// seven rings.
			for (int r = 70; x + r < canvas.Width; r += 20)
			{
				// Alpha falls as the radius grows. For a width of 300, r = 70 gives
				// 128·(2·119/300) + 100 ≈ 201, and r = 90 gives about 179.
				color.A = (byte)(128f * ((2f * (width / 2f - 1.3f * r + 60f)) / width) + 100f);
				paint.Color = color;

				// A step of π/16 over a full turn draws 32 dots per ring.
				for (float t = 0; t < 2 * Java.Lang.Math.Pi; t += (float)Java.Lang.Math.Pi / 16)
				{
					float x0 = (float)(x + Java.Lang.Math.Cos(t) * r);
					float y0 = (float)(y + Java.Lang.Math.Sin(t) * r);
					canvas.DrawCircle(x0, y0, 2, paint);
				}
			}

		}
	}

}
