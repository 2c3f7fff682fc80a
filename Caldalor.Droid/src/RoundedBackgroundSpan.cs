/*
 * Draws the spanned text in green on a pale blue rounded rectangle as wide as the measured text,
 * with both shifted down 12 pixels.
 */
using Android.Text.Style;
using Android.Graphics;
using Android.App;

namespace Caldalor.Droid
{
	public class RoundedBackgroundSpan : ReplacementSpan
	{

		public RoundedBackgroundSpan ()
		{
			
		}

		public override void Draw (Android.Graphics.Canvas canvas, Java.Lang.ICharSequence text, int start, int end, float x, int top, int y, int bottom, Android.Graphics.Paint paint)
		{
			// Moves the baseline down 12 pixels, and the bottom of the rectangle with it.
			y += 12;
			bottom += 12;
			// The rectangle uses the same measured width that GetSize reports, so the background
			// covers exactly the space reserved for the text.
			RectF r = new RectF (x, top, x + MeasureText (paint, text, start, end), bottom);
			paint.Color = Application.Context.Resources.GetColor (Resource.Color.MediumPaleBlue);
			canvas.DrawRoundRect (r, 20, 20, paint);
			// The shared paint's colour is changed for the rectangle and again for the text, so
			// the caller's paint is left green.
			paint.Color = Application.Context.Resources.GetColor(Resource.Color.MediumLightGreen);
			canvas.DrawText (text, start, end, x, y, paint);

		}

		public override int GetSize (Android.Graphics.Paint paint, Java.Lang.ICharSequence text, int start, int end, Android.Graphics.Paint.FontMetricsInt fm)
		{

			// The width is rounded to whole pixels, so a measured 57.6 reserves 58.
			return Java.Lang.Math.Round (MeasureText (paint, text, start, end));
		}

		float MeasureText (Android.Graphics.Paint paint, Java.Lang.ICharSequence text, int start, int end)
		{
			return paint.MeasureText (text, start, end);
		}
	}
}
