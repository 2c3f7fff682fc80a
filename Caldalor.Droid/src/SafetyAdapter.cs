/*
 * Shows each string of an array as a row built from the Filter_Setting_Preference layout, with the
 * string in SettingListText, and reuses recycled rows.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;


namespace Caldalor.Droid
{
	public class SafetyAdapter : BaseAdapter<TableRow>
	{
		Context context;
		Activity activity;
		string[] itemList;

		public SafetyAdapter(Context c, Activity a, string[] itemList)
		{
			context = c;
			activity = a;
			this.itemList = itemList;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		#region implemented abstract members of BaseAdapter

		/// <summary>
		/// Returns null for every position, so nothing can rely on the indexer; rows come from
		/// itemList in GetView.
		/// </summary>
		public override TableRow this[int position]
		{
			get
			{
				return null;
			}
		}

		public override int Count
		{
			get
			{
				// itemList must not be null, or Count throws.
				return itemList.Length;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = itemList[position];
			View view = convertView;
			if (view == null)
			{ // no view to re-use, create new
				// Passing null as the parent inflates the row without layout parameters from the
				// list.
				view = activity.LayoutInflater.Inflate(Resource.Layout.Filter_Setting_Preference, null);
			}
			// The text is set on every call because a reused row still holds the string it last
			// showed.
			view.FindViewById<TextView>(Resource.Id.SettingListText).Text = item;
			return view;
		}
		#endregion
	}
}
