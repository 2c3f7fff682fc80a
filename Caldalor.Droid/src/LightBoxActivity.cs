/*
 * Shows one photo full screen from the URL in the intent, with a cancel button and, when the
 * intent asks for it, a delete button, both added to the layout before the image. Deleting finds
 * the picture in the chosen event's picture list by URL, removes it and saves the event. If the
 * save fails, the picture is put back at its old index and an error toast appears. The loading
 * overlay is built in OnCreate and is shown only while DeletePhoto runs.
 */
using System;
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
using Android.Support.V4.Widget;
using UrlImageViewHelper;
using Squareup.Picasso;
using Kinvey.Core;

namespace Caldalor.Droid
{
	/// <summary>
	/// Full-screen photo viewer. The URL comes from the DOWNLOAD_URL extra, and the delete button
	/// appears only when SHOW_DELETE_BUTTON is exactly "YES".
	/// </summary>
	[Activity (Label = "", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Lightbox.Modal", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]		
	public class LightBoxActivity : Activity
	{
		/// <summary>
		/// DeletePhoto compares this URL with each picture's DownloadUrl to find the entry to
		/// remove.
		/// </summary>
		string LightBoxPhotoUrl;
		ProgressDialog LoadingOverlay;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			// Create your application here
			SetContentView(Resource.Layout.Lightbox);

			// The overlay cannot be cancelled, so the user waits out the update; DeletePhoto
			// dismisses it on both success and failure.
			LoadingOverlay = new ProgressDialog(this) { Indeterminate = true };
			LoadingOverlay.SetProgressStyle(ProgressDialogStyle.Spinner);
			LoadingOverlay.SetCancelable(false);

			LightBoxPhotoUrl = Intent.GetStringExtra ("DOWNLOAD_URL");
			var showDeleteBtn = Intent.GetStringExtra ("SHOW_DELETE_BUTTON");

			var layout = FindViewById<LinearLayout> (Resource.Id.event_filters);
			var backBtn = new Button (this);
			backBtn.Text = this.Resources.GetString (Resource.String.Cancel);

			// Pops this screen's ParentActivityStack entry before finishing, so the stack stays
			// paired with open activities.
			backBtn.Click += (sender, e) => {

				((ApplicationState)(Application)).ParentActivityStack.Pop ();
				Finish ();
			};

			layout.AddView (backBtn);

			// Copies the container's layout params, then makes the button full width and only as
			// tall as its content.
			LinearLayout.LayoutParams BBp = new LinearLayout.LayoutParams (layout.LayoutParameters);
			BBp.Height = ViewGroup.LayoutParams.WrapContent; 
			BBp.Width = ViewGroup.LayoutParams.MatchParent; 
			backBtn.LayoutParameters = BBp;

			// The comparison is exact and case-sensitive, so a missing extra or "yes" shows no
			// delete button.
			if (showDeleteBtn == "YES") {
				System.Console.WriteLine ("ADD DELETE");
				var deleteBtn = new Button (this);
				deleteBtn.Text = this.Resources.GetString (Resource.String.DeleteTitle);
				deleteBtn.Click += DeletePhoto;

				layout.AddView (deleteBtn);

				LinearLayout.LayoutParams DBp = new LinearLayout.LayoutParams (layout.LayoutParameters);
				DBp.Height = ViewGroup.LayoutParams.WrapContent; 
				DBp.Width = ViewGroup.LayoutParams.MatchParent; 
				deleteBtn.LayoutParameters = DBp;
			}

			ScrollableImageView image = new ScrollableImageView(this);
			image.SetUrlDrawable (LightBoxPhotoUrl);
			image.SetScaleType (ImageView.ScaleType.CenterCrop);

			layout.AddView (image);

			LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams (layout.LayoutParameters);
			lp.Height = ViewGroup.LayoutParams.MatchParent; 
			lp.Width = ViewGroup.LayoutParams.MatchParent; 
			lp.Gravity = Android.Views.GravityFlags.Center;
			image.LayoutParameters = lp;
			
			// The later scale type wins, so the photo is shown with FitCenter.
			image.SetScaleType (ImageView.ScaleType.FitCenter);
		}
			
		async void DeletePhoto (object sender, EventArgs e)
		{
			LoadingOverlay.SetMessage(Resources.GetString(Resource.String.PleaseWaitLabel));
			LoadingOverlay.Show();

			var indexToDeleted = 0;
			// The scan does not stop at a match, so when several pictures share the URL the last
			// matching one is used.
			foreach (KinveyFileReference photo in ((ApplicationState)Application).EventChosen.Pictures) {
				if (photo.DownloadUrl == LightBoxPhotoUrl) {
					indexToDeleted = ((ApplicationState)Application).EventChosen.Pictures.IndexOf (photo);
				}
			}

			// The removed entry is kept so the catch block can reinsert it at the same index and
			// leave the list as it was.
			var deleted = ((ApplicationState)Application).EventChosen.Pictures [indexToDeleted];
			((ApplicationState)Application).EventChosen.Pictures.RemoveAt (indexToDeleted);

			// The picture is removed from the local list before this call, so Update saves the
			// event without it.
			try{
			  await ((ApplicationState)Application).EventChosen.Update();
              
			}catch{
				((ApplicationState)Application).EventChosen.Pictures.Insert (indexToDeleted, deleted);
				LoadingOverlay.Dismiss();
				Toast.MakeText(this, this.Resources.GetString(Resource.String.GeneralError), ToastLength.Long).Show();
				return;
			}

			LoadingOverlay.Dismiss();
			Toast.MakeText(this, this.Resources.GetString(Resource.String.PhotoDeleted), ToastLength.Long).Show();
			// Navigation happens only after Update succeeds; a failure returns early and keeps the
			// viewer open.
			AndroidService.NavigateUp(this, true);
		}
	}
}
