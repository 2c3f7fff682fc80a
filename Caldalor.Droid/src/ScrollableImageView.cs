using System;

using Android.Content;
using Android.Widget;

namespace Caldalor.Droid
{
	/// <summary>
	/// The image view of the photo lightbox.
	/// </summary>
	public class ScrollableImageView : ImageView
	{
		public ScrollableImageView (Context context) : base (context)
		{
		}
	}
}
