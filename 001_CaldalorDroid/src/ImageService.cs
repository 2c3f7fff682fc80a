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
		/// Returns null on any failure, including network errors or an empty body, so callers must
		/// check for null.
		/// </summary>
		public async static Task<Bitmap> DownloadBitmapAsync (string url)
		{
			Bitmap bitmap;

			HttpClient httpClient = new HttpClient ();
			try{
				var imageBytes = await httpClient.GetByteArrayAsync (url);
				// A body that does not decode as an image also yields null from the decode call.
				if (imageBytes != null && imageBytes.Length > 0) {
					bitmap = await BitmapFactory.DecodeByteArrayAsync (imageBytes, 0, imageBytes.Length);
					return bitmap;
				}
			}catch(Exception ex){
				return null;
			}


			return null;

		}

		/// <summary>
		/// Returns the bitmap it was given; width and height do not change the result.
		/// </summary>
		public static Bitmap ResizeBitmap(Bitmap bitmap,int width, int height)
		{
			//Get the width and height of decoded image
			var options = new BitmapFactory.Options {
				InJustDecodeBounds = true
			};

			// The options are never passed to a decode, so both values remain at their defaults
			// and the sample-size branch has no effect.
			var imgHeight = options.OutHeight;
			var imgWidth = options.OutWidth;

			//Calculate sample size/ scale value of the image dimensions
			var sample = 1;
			if (imgHeight > height || imgWidth > width) {
				var prove = imgWidth <= imgHeight ? imgWidth / width: imgHeight / height;
				sample = prove;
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
		/// Unlisted event types fall back to the white "others" icon.
		/// </summary>
		public static int GetWhiteEventGlyph(EventType eT)
		{
			switch (eT) {
			case EventType.Breakfast:
				return Resource.Drawable.WhiteBreakfast;
			case EventType.Brunch:
				return Resource.Drawable.WhiteBrunch;

			case EventType.Coffee:
				return Resource.Drawable.WhiteCoffee;

			case EventType.Concert:
				return Resource.Drawable.WhiteConcert;

			case EventType.Drinks:
				return Resource.Drawable.WhiteDrink;
			case EventType.Exibit:
				return Resource.Drawable.WhiteExibit;

			case EventType.Gym:
				return Resource.Drawable.WhiteGym;
			case EventType.Movie:
				return Resource.Drawable.WhiteMovie;
			case EventType.Other:
				return Resource.Drawable.WhiteOthers;
			case EventType.Shopping:
				return Resource.Drawable.WhiteShopping;
			case EventType.Theater:
				return Resource.Drawable.WhiteTheater;
			case EventType.Dinner:
				return Resource.Drawable.WhiteDinner;
			case EventType.Lunch:
				return Resource.Drawable.WhiteLunch;
			case EventType.Diner:
				return Resource.Drawable.WhiteDiner;
			case EventType.Venue:
				return Resource.Drawable.WhiteVenue;
			default:
				return Resource.Drawable.WhiteOthers;

			}
		}

		/// <summary>
		/// Unlisted event types fall back to the gray "other" icon.
		/// </summary>
		public static int GetGrayEventGlyph(EventType ET)
		{
			switch (ET) {
			case EventType.Breakfast:
				return Resource.Drawable.GrayBreakfast;
			case EventType.Brunch:
				return Resource.Drawable.GrayBrunch;

			case EventType.Coffee:
				return Resource.Drawable.GrayCoffee;

			case EventType.Concert:
				return Resource.Drawable.GrayConcert;

			case EventType.Drinks:
				return Resource.Drawable.GrayDrink;
			case EventType.Exibit:
				return Resource.Drawable.GrayExibit;

			case EventType.Gym:
				return Resource.Drawable.GrayGym;
			case EventType.Movie:
				return Resource.Drawable.GrayMovie;
			case EventType.Other:
				return Resource.Drawable.GrayOther;
			case EventType.Shopping:
				return Resource.Drawable.GrayShopping;
			case EventType.Theater:
				return Resource.Drawable.GrayTheater;
			case EventType.Dinner:
				return Resource.Drawable.GrayDinner;
			case EventType.Lunch:
				return Resource.Drawable.GrayLunch;
			case EventType.Diner:
				return Resource. Drawable.GrayDiner;
			case EventType.Venue:
				return Resource.Drawable.GrayVenue;
			default:
				return Resource.Drawable.GrayOther;

			}
		}

		/// <summary>
		/// Returns one dot per step with the current one highlighted; a CurrentStep outside 0 to
		/// TotalStep-1 highlights none, and TotalStep 0 gives an empty list.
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

				if (i != 0) {
					// Every dot after the first gets 45 px of left padding as spacing.
					image.SetPadding (45, 0, 0, 0);
				}
				progress.Add (image);
			}

			return progress;
		}

		public static List<ImageView> DrawTweetIndicators(Context context, int CurrentStep, int TotalStep)
		{

			List<ImageView> progress = new List<ImageView> ();

			for (int i = 0; i < TotalStep; i++) {

				ImageView image = new ImageView (context);

				if (i == CurrentStep) {
					image.SetImageDrawable (context.Resources.GetDrawable (Resource.Drawable.HighlightedCircle));
					// Only the highlighted dot gets 15 px of bottom padding, lifting it above the
					// others.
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
