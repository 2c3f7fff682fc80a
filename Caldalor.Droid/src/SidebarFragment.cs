/*
 * Holds three sidebar screens: two lists that open a safety or settings screen by row position,
 * and a messages screen that loads the signed-in person's threads behind a spinner. Each fragment
 * takes a context in its constructor and falls back to its activity when Android creates it
 * without one. The list fragments rebuild their adapter on every resume. MessagesFragment starts
 * loading in OnCreateView and hands the result to the UI thread for drawing.
 */
using System;
using Android.OS;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using System.Collections.Generic;
using Caldalor.Core;
using Android.Views.Animations;
using Squareup.Picasso;
using Message = Caldalor.Core.Message;

namespace Caldalor.Droid {
	public class SafetyFragment:ListFragment {
		Android.Content.Context context;
		public SafetyFragment(Android.Content.Context c) {
			context = c;
		}
		public SafetyFragment() {
		}
		public override void OnResume ()
		{
			base.OnResume ();
			// Android recreates a fragment through the parameterless constructor; its context is then the activity.
			context = context ?? Activity;
			// The theme's action bar height becomes top padding, and turning clip-to-padding off
			// lets rows scroll under the action bar while the first row starts below it.
			TypedArray styledAttributes = Activity.Theme.ObtainStyledAttributes(new int[] { Android.Resource.Attribute.ActionBarSize });
			int actionBarHeight = (int) styledAttributes.GetDimension(0, 0);
			styledAttributes.Recycle ();

			this.ListAdapter = new SafetyAdapter (context, Activity, context.Resources.GetStringArray (Resource.Array.safety_list));
			ListView.SetPadding (0, actionBarHeight, 0, 0);
			ListView.SetClipToPadding (false);
		}
		public override void OnListItemClick (ListView l, View v, int position, long id)
		{
			Intent intent = null;
			// Rows 0, 1 and 2 open SafeCommunityActivity, SafeGeolocActivity and
			// SafeGuidelinesActivity, in list order.
			switch (position) {
			case 0:
				intent = new Intent (context, typeof(SafeCommunityActivity));
				break;
			case 1:
				intent = new Intent (context, typeof(SafeGeolocActivity));
				break;
			case 2:
				intent = new Intent (context, typeof(SafeGuidelinesActivity));
				break;
			default:
				break;
			}
			context.StartActivity (intent);
		}
	}
	public class SettingsFragment:ListFragment {
		private Context context;
		public SettingsFragment (Context c) {
			context = c;
		}
		public SettingsFragment () {
		}
		public override void OnResume ()
		{
			base.OnResume ();
			// Android recreates a fragment through the parameterless constructor; its context is then the activity.
			context = context ?? Activity;
			TypedArray styledAttributes = Activity.Theme.ObtainStyledAttributes(new int[] { Android.Resource.Attribute.ActionBarSize });
			int actionBarHeight = (int) styledAttributes.GetDimension(0, 0);
			styledAttributes.Recycle ();

			this.ListAdapter = new SettingsAdapter (context, Activity, context.Resources.GetStringArray (Resource.Array.settings_list));
			ListView.SetPadding (0, actionBarHeight, 0, 0);
			ListView.SetClipToPadding (false);
		}
		public override void OnListItemClick (ListView l, View v, int position, long id)
		{
			Intent intent = null;
			// The same position-to-screen mapping opens account, location and support settings.
			switch (position) {
			case 0:
				intent = new Intent (context, typeof(AccountSettingsActivity));
				break;
			case 1:
				intent = new Intent (context, typeof(LocationSettingsActivity));
				break;
			case 2:
				intent = new Intent (context, typeof(SupportSettingsActivity));
				break;
			default:
				break;
			}
			context.StartActivity (intent);
		}
	}
	public class MessagesFragment:Fragment {
		Context context;
		private View view;
		private ProgressDialog LoadingOverlay;
		public MessagesFragment(Context c) {
			context = c;
		}
		public MessagesFragment() {
		}
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			base.OnCreateView (inflater, container, savedInstanceState);
			view = inflater.Inflate (Resource.Layout.FragmentMessages, container, false);
			// Android recreates a fragment through the parameterless constructor; its context is then the activity.
			context = context ?? Activity;

			// The user cannot dismiss the spinner; FetchMessages dismisses it whether loading
			// succeeds or fails.
			LoadingOverlay = new ProgressDialog (context);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (Resources.GetString (Resource.String.search_loading));
			LoadingOverlay.SetCancelable (false);
			LoadingOverlay.Show ();

			// FetchMessages is async void, so the view is returned while loading goes on.
			FetchMessages ();
			return view;
		}
		private async void FetchMessages() {

			try {
				Dictionary<int, Message> myMessages = null;
				// ContinueWith runs off the UI thread, so drawing is posted through RunOnUiThread.
				// If ShowThreads fails, reading Result throws there, the awaited continuation
				// faults and the catch below shows the toast.
				await ((ApplicationState)context.ApplicationContext).Person.ShowThreads().ContinueWith (msgs => {
					myMessages = new Dictionary<int, Message>();
					// Keys are numbered from 0 in thread order, so they match list positions.
					int i = 0;
					foreach(Message msg in msgs.Result) {
						try { myMessages.Add(i++, msg); } catch { Console.WriteLine("error adding message to dictionary [MESSAGES FRAGMENT]"); };
					}
					Activity.RunOnUiThread(()=>{DrawMessages(myMessages);});
				});
			} catch(Exception e) {
				Console.WriteLine ("[MESSAGES FRAGMENT] SHIT'S BROKEN: " + e);
				Toast.MakeText (context, context.Resources.GetString (Resource.String.error_message), ToastLength.Long).Show ();
			}
			LoadingOverlay.Dismiss ();
		}
		private void DrawMessages(Dictionary<int, Message> msgs) {
			ListView lv = view.FindViewById<ListView> (Resource.Id.messages_list_view);
			lv.Adapter = new MessagesAdapter (context, msgs);
			// Padding is reset to zero here, unlike the list fragments, which pad by the action
			// bar height.
			lv.SetPadding (0, 0, 0, 0);
		}
	}
}
