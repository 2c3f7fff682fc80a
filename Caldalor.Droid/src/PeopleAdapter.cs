/*
 * Shows people as square cells in a two-column grid, each with a picture, a name and age line, and
 * favorite and online markers. Tapping a cell opens the profile of that person, passed on through
 * PersonChosen in ApplicationState.
 */
using Android.Content;
using Android.Views;
using Squareup.Picasso;
using System.Collections.Generic;
using Android.Widget;
using Caldalor.Core;
using Android.Media;
using Android.Graphics;
using System;

namespace Caldalor.Droid {
	public class PeopleAdapter:BaseAdapter {
		private readonly Context context;
		private readonly Dictionary<int, Person> PeopleDict;
		private readonly int cellSize;
		public PeopleAdapter(Context c, Dictionary<int, Person> ppl) {
			this.context = c;
			PeopleDict = ppl;
			// Half the screen width in pixels gives two square cells per row, for example 540 on a
			// 1080-pixel-wide screen.
			cellSize = context.Resources.DisplayMetrics.WidthPixels / 2;
		}
		public override int Count {
			get { return PeopleDict.Count; }
		}
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}
		public override long GetItemId (int position)
		{
			return 0;
		}
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = LayoutInflater.FromContext(context).Inflate(Resource.Layout.SurferGridItem, parent, false);
			view.LayoutParameters = new GridView.LayoutParams (cellSize, cellSize);

			ImageView thumbnail = view.FindViewById<ImageView> (Resource.Id.surfer_grid_thumbnail);

			// The thumbnail comes first, then the full picture, then a placeholder; Tag keeps the
			// chosen URL or the literal string "null".
			if (PeopleDict [position].PictureThumb != null && PeopleDict [position].PictureThumb.DownloadUrl != null) {
				Picasso.With (context).Load (PeopleDict [position].PictureThumb.DownloadUrl).Into (thumbnail);
				view.Tag = PeopleDict[position].PictureThumb.DownloadUrl;
			} else if (PeopleDict [position].Picture != null && PeopleDict [position].Picture.DownloadUrl != null) {
				Picasso.With (context).Load (PeopleDict [position].Picture.DownloadUrl).Into (thumbnail);
				view.Tag = PeopleDict[position].Picture.DownloadUrl;
			} else {
				thumbnail.SetImageDrawable (context.Resources.GetDrawable (Resource.Drawable.placeholder));
				view.Tag = "null";
			}

			TextView textView = view.FindViewById<TextView> (Resource.Id.surfer_grid_nameage);
			ImageView ifFavoriteGlyph = view.FindViewById<ImageView> (Resource.Id.if_favorite_glyph);
			ImageView ifOnlineGlyph = view.FindViewById<ImageView> (Resource.Id.if_online_glyph);

			textView.Text = PeopleDict [position].GetNameAgeString ();
			if (((ApplicationState)context.ApplicationContext).FavoritesIDRolodex.Contains (PeopleDict [position].Id)) {
				ifFavoriteGlyph.Visibility = ViewStates.Visible;
			} else {
				ifFavoriteGlyph.Visibility = ViewStates.Invisible;
			}

			// The online marker shows only for records with Version 5 or higher that were updated
			// in the last ten minutes of local time. At 12:00, a LastUpdate of 11:52 shows it and
			// 11:45 does not.
			if (PeopleDict [position].Version >= 5) {	
				if (PeopleDict [position].LastUpdate >= DateTime.Now.AddMinutes (-10)) {
					ifOnlineGlyph.Visibility = ViewStates.Visible;
				} else {
					ifOnlineGlyph.Visibility = ViewStates.Invisible;
				}
			} else {
				ifOnlineGlyph.Visibility = ViewStates.Invisible;
			}

			//for fixing status bar
			float density = context.Resources.DisplayMetrics.Density;
			// This converts 25 dp to pixels with rounding; at density 2.0 it gives 50.
			int statusHeight = (int)(25 * density + 0.5f);

			RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams (view.LayoutParameters);
			layoutParams.Height = statusHeight;
			// The name strip is pinned to the bottom of the cell: a 540 cell with a 50 strip gets
			// a top margin of 490.
			layoutParams.TopMargin = cellSize - statusHeight;
			textView.LayoutParameters = layoutParams;

			view.Click += (sender, e) => {
				((ApplicationState) context.ApplicationContext).PersonChosen = PeopleDict[position];
				Intent intent = new Intent (context, typeof(ProfileActivity));
				context.StartActivity (intent);
			};
			return view;
		}
	}
}
