/*
 * Shows the chosen person's pictures one at a time in a square image switcher that can be swiped
 * through with wraparound. OnCreate hides the switcher and posts GetImages, which downloads each
 * valid picture link on a pool thread. Back on the UI thread it either closes with a toast when
 * nothing loaded, or wires swipe detection and calls LayoutImages. LayoutImages and OnFling share
 * ImageList and CurrentPicIndex, and OnFling keeps the index within the list's bounds.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Squareup.Picasso;
using System.Threading;

namespace Caldalor.Droid {
	[Activity (Label = "Profile", Icon = "@drawable/profile", ScreenOrientation = ScreenOrientation.Portrait)]
	public class ProfileLightboxActivity : Activity, GestureDetector.IOnGestureListener {
		RelativeLayout RelativeLayoutContainer;
		ImageSwitcher ImgSwitcher;
		ProgressBar ProgressSpinner;
		List<Bitmap> ImageList;
		int CurrentPicIndex;

		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			SetContentView (Resource.Layout.ProfileLightBox);
			
			ActionBar.SetBackgroundDrawable ((((ApplicationState)Application).ActionBarBackground));
			ActionBar.SetDisplayHomeAsUpEnabled (true);
            ActionBar.SetHomeButtonEnabled(true);

			RelativeLayoutContainer = FindViewById<RelativeLayout> (Resource.Id.rlImageSwitcherContainer);
			ImgSwitcher = FindViewById <ImageSwitcher> (Resource.Id.imgSwitcherLightbox);
			ProgressSpinner = FindViewById <ProgressBar> (Resource.Id.flpSpinner);

			ImageList = new List<Bitmap>();
			CurrentPicIndex = 0;

			ImgSwitcher.Visibility = ViewStates.Invisible;

			// Queued on the container's message queue, so GetImages runs after OnCreate has
			// returned.
			RelativeLayoutContainer.Post(GetImages);

		}

		/// <summary>
		/// Get Bitmap images from the chosen person's pictures.
		/// </summary>
		private void GetImages() {
			// Picasso's Get downloads synchronously, so the loop runs off the UI thread; ImageList
			// is only read after RunOnUiThread.
			ThreadPool.QueueUserWorkItem (o => {
				foreach(String HttpLink in ((ApplicationState)Application).PersonChosen.GetValidPicList()) {
					// A picture that can't be downloaded is left out.
					try {
						ImageList.Add (Picasso.With(this).Load (HttpLink).Get ());
					} catch (Exception ex) {
						Console.WriteLine (ex);
					}
				}

				RunOnUiThread (() => {
					// With no picture downloaded there is nothing to show: the error is told and
					// the lightbox closes.
					if (ImageList.Count == 0) {
						Toast.MakeText (this, Resources.GetString (Resource.String.image_error), ToastLength.Long).Show ();
						Finish ();
						return;
					}

					// Swiping is wired only when more than one valid link exists.
					if(((ApplicationState)Application).PersonChosen.GetValidPicList().Count > 1) {
						GestureDetector _gestureDetector = new GestureDetector(this);
						ImgSwitcher.Touch += (object sender, View.TouchEventArgs e) => {
							_gestureDetector.OnTouchEvent(e.Event);
						};
					}

					ImgSwitcher.Visibility = ViewStates.Visible;
					ProgressSpinner.Visibility = ViewStates.Gone;
					Console.WriteLine("LAYOUT IMAGES");
					LayoutImages();
				});
			});
		}

		private void LayoutImages() {
			RelativeLayout.LayoutParams ImgSwitcherParams;
			// The container's width is used for both sides, making the switcher square: a
			// 720-pixel-wide container gives a 720 by 720 switcher, centred vertically.
			ImgSwitcherParams = new RelativeLayout.LayoutParams(RelativeLayoutContainer.LayoutParameters) {
				Width = RelativeLayoutContainer.Width,
				Height = RelativeLayoutContainer.Width
			};
		
			ImgSwitcherParams.AddRule(LayoutRules.CenterVertical);
			ImgSwitcher.LayoutParameters = ImgSwitcherParams;

			ImgSwitcher.SetImageDrawable (new BitmapDrawable (Resources, ImageList[CurrentPicIndex]));

			RelativeLayoutContainer.Invalidate();
		}

		public bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) {
			// A rightward fling (positive velocityX) steps back and wraps around: with three
			// images, index 0 becomes 2.
			if (velocityX > 0) {
				ImgSwitcher.SetInAnimation (this, Resource.Animation.slideInLeft);
				ImgSwitcher.SetOutAnimation (this, Resource.Animation.slideOutRight);
				if (CurrentPicIndex == 0) 
					CurrentPicIndex = ImageList.Count - 1;
				else
					CurrentPicIndex--;
			}

			// A leftward fling steps forward and wraps around: with three images, index 2 becomes
			// 0. A zero velocity leaves the index unchanged.
			if(velocityX < 0) {
				ImgSwitcher.SetInAnimation (this, Resource.Animation.slideInRight);
				ImgSwitcher.SetOutAnimation (this, Resource.Animation.slideOutLeft);
				if (CurrentPicIndex == ImageList.Count - 1) 
					CurrentPicIndex = 0;
				else
					CurrentPicIndex++;
			}

			ImgSwitcher.SetImageDrawable (new BitmapDrawable (Resources, ImageList[CurrentPicIndex]));

			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Any menu item, including the home button enabled in OnCreate, sets Result.Ok and
			// closes the lightbox.
			SetResult (Result.Ok);
			Finish ();
			return base.OnOptionsItemSelected (item);
		}

		#region IOnGestureListener implementation
		public bool OnSingleTapUp (MotionEvent e)
		{
			return false;
		}

		public bool OnDown (MotionEvent e)
		{
			return false;
		}

		public void OnLongPress (MotionEvent e)
		{
			
		}

		public bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			return false;
		}

		public void OnShowPress (MotionEvent e)
		{
			
		}

		#endregion
	}
}
