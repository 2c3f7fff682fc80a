/*
 * Lists each string of an array in rows inflated from the Filter_Setting_Preference layout,
 * writing the string into SettingListText and reusing any recycled row.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.App;

namespace Caldalor.Droid
{
	public class SettingsAdapter : BaseAdapter<TableRow>
	{
		Context context;
		Activity activity;
		string[] itemList;

		public SettingsAdapter(Context c, Activity a, string[] itemList)
		{
			context = c;
			activity = a;
			this.itemList = itemList;
		}

		public override long GetItemId(int position)
		{
			// The item id is just the position, so an item's id changes if the array is reordered.
			return position;
		}

		#region implemented abstract members of BaseAdapter

		public override TableRow this[int position]
		{
			get
			{
				// The indexer always yields null; only Count and GetView read itemList.
				return null;
			}
		}

		public override int Count
		{
			get
			{
				return itemList.Length;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = itemList[position];
			View view = convertView;
			if (view == null)
			{ // no view to re-use, create new
				// A row is inflated only when the list has no recycled row to hand over.
				view = activity.LayoutInflater.Inflate(Resource.Layout.Filter_Setting_Preference, null);
			}
			// Overwriting the text each time replaces the previous row's string in a reused view.
			view.FindViewById<TextView>(Resource.Id.SettingListText).Text = item;
			return view;
		}
		#endregion


	}
}
