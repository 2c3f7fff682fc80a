/*
 * Static helpers for the Android views: they download and decode remote images, pick a white or
 * gray drawable for an event category, and build rows of dot images that mark a place in a
 * sequence. Every download goes through the one HTTP client held in a static field. The glyph and
 * dot methods only return resource ids or new, unattached ImageViews, and the caller adds the
 * views to a layout.
 */
using System;
using Android.Content;
using Android.Graphics;
using System.Net.Http;
using System.Threading.Tasks;

using Android.Widget;
using Caldalor.Core;
using Android.Views;
using System.Collections.Generic;


namespace Caldalor.Droid
{
	public static class ImageService
	{
		/// <summary>
		/// One client for every download, so no connections are left behind per call.
		/// </summary>
		static readonly HttpClient Http = new HttpClient ();

		/// <summary>
		/// Fetches the whole response as bytes, then decodes them with BitmapFactory. Callers must
		/// handle a null result, which stands for a failed request, an empty body, or bytes
		/// BitmapFactory cannot decode.
		/// </summary>
		public async static Task<Bitmap> DownloadBitmapAsync (string url)
		{
			try{
				var imageBytes = await Http.GetByteArrayAsync (url);
				// A zero-length body is never passed to the decoder and falls through to the null
				// at the end.
				if (imageBytes != null && imageBytes.Length > 0) {
					return await BitmapFactory.DecodeByteArrayAsync (imageBytes, 0, imageBytes.Length);
				}
			}catch(Exception ex){
				// Any exception from the request or the decode, such as a network error or a
				// non-success status, ends here as null, so nothing is thrown to the caller.
				return null;
			}


			return null;

		}

		public static Bitmap ResizeBitmap(Bitmap bitmap,int width, int height)
		{
			//Get the width and height of decoded image
			var options = new BitmapFactory.Options {
				InJustDecodeBounds = true
			};

			var imgHeight = options.OutHeight;
			var imgWidth = options.OutWidth;

			//Calculate sample size/ scale value of the image dimensions
			var sample = 1;
			if (imgHeight > height || imgWidth > width) {
				sample = imgWidth <= imgHeight ? imgWidth / width: imgHeight / height;
			}

			options.InSampleSize = sample;
			options.InJustDecodeBounds = false;

			try{
				return bitmap;
			}catch(Exception ex){
				Console.WriteLine ("ERROR: " + ex);
				return null;
			}
		}


		/// <summary>
		/// Maps a category to its white glyph id. PerformingArts uses the music drawable and Pets
		/// uses the pet-friendly one.
		/// </summary>
		public static int GetWhiteEventGlyph(EventType eT)
		{
			switch (eT) {
			case EventType.Nightlife:
				return Resource.Drawable.w_nightlife;
			case EventType.PerformingArts:
				return Resource.Drawable.w_music;

			case EventType.Art:
				return Resource.Drawable.w_art;

			case EventType.Dining:
				return Resource.Drawable.w_dining;

			case EventType.Educational:
				return Resource.Drawable.w_educational;
			case EventType.Literary:
				return Resource.Drawable.w_literary;

			case EventType.Volunteer:
				return Resource.Drawable.w_volunteer;
			case EventType.Networking:
				return Resource.Drawable.w_networking;
			case EventType.FamilyFriendly:
				return Resource.Drawable.w_family;
			case EventType.Rally:
				return Resource.Drawable.w_rally;
			case EventType.Athletics:
				return Resource.Drawable.w_athletics;
			case EventType.Outdoors:
				return Resource.Drawable.w_outdoors;
			case EventType.Pets:
				return Resource.Drawable.w_petfriendly;
			case EventType.Festival:
				return Resource.Drawable.w_festival;
			case EventType.Other:
				return Resource.Drawable.w_other;
			// Any value without its own case gets the same glyph as Other, so the method always
			// returns a drawable id.
			default:
				return Resource.Drawable.w_other;

			}
		}

		/// <summary>
		/// Uses the same mapping as the white version but picks the gy_ drawables, so both switches
		/// must gain a case when a category is added.
		/// </summary>
		public static int GetGrayEventGlyph(EventType ET)
		{
			switch (ET) {
			case EventType.Nightlife:
				return Resource.Drawable.gy_nightlife;
			case EventType.PerformingArts:
				return Resource.Drawable.gy_music;

			case EventType.Art:
				return Resource.Drawable.gy_art;

			case EventType.Dining:
				return Resource.Drawable.gy_dining;

			case EventType.Educational:
				return Resource.Drawable.gy_educational;
			case EventType.Literary:
				return Resource.Drawable.gy_literary;

			case EventType.Volunteer:
				return Resource.Drawable.gy_volunteer;
			case EventType.Networking:
				return Resource.Drawable.gy_networking;
			case EventType.FamilyFriendly:
				return Resource.Drawable.gy_family;
			case EventType.Rally:
				return Resource.Drawable.gy_rally;
			case EventType.Athletics:
				return Resource.Drawable.gy_athletics;
			case EventType.Outdoors:
				return Resource.Drawable.gy_outdoors;
			case EventType.Pets:
				return Resource.Drawable.gy_petfriendly;
			case EventType.Festival:
				return Resource.Drawable.gy_festival;
			case EventType.Other:
				return Resource.Drawable.gy_other;
			default:
				return Resource.Drawable.gy_other;

			}
		}

		/// <summary>
		/// Builds TotalStep dot views and highlights the one at index CurrentStep, counting from
		/// zero. For example, CurrentStep 1 with TotalStep 3 gives dim, bright, dim. A CurrentStep
		/// outside 0 to TotalStep-1 highlights none, and a TotalStep of zero or less returns an
		/// empty list.
		/// </summary>
		public static List<ImageView> DrawProgress(Context context, int CurrentStep, int TotalStep)
		{

			List<ImageView> progress = new List<ImageView> ();

			for (int i = 0; i < TotalStep; i++) {

				ImageView image = new ImageView (context);

				if (i == CurrentStep) {
					image.SetImageDrawable (context.Resources.GetDrawable (Resource.Drawable.HighlightedCirclePortal));
				} else {
					image.SetImageDrawable (context.Resources.GetDrawable (Resource.Drawable.LowlightedCirclePortal));
				}

				// Only the dots after the first get 45 pixels of left padding, so the gaps fall
				// between dots and not before the row.
				if (i != 0) {
					image.SetPadding (45, 0, 0, 0);
				}
				progress.Add (image);
			}

			return progress;
		}

		/// <summary>
		/// Runs the same loop as DrawProgress but uses the non-portal circle drawables and puts no
		/// spacing between dots.
		/// </summary>
		public static List<ImageView> DrawTweetIndicators(Context context, int CurrentStep, int TotalStep)
		{

			List<ImageView> progress = new List<ImageView> ();

			for (int i = 0; i < TotalStep; i++) {

				ImageView image = new ImageView (context);

				if (i == CurrentStep) {
					image.SetImageDrawable (context.Resources.GetDrawable (Resource.Drawable.HighlightedCircle));
					// Only the highlighted dot gets 15 pixels of bottom padding; the dim ones have
					// none.
					image.SetPadding (0, 0, 0, 15);
				} else {
					image.SetImageDrawable (context.Resources.GetDrawable (Resource.Drawable.LowlightedCircle));
				}



				progress.Add (image);
			}

			return progress;
		}


	}
}
