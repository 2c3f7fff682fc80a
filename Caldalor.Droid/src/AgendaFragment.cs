/*
 * Inflates the event grid layout, shows a spinner the user cannot cancel, and starts loading the
 * current person's events without blocking view creation. FetchEvents awaits the person's event
 * query, sorts the results by date and keys them 0, 1, 2… by position for EventsAdapter. The grid
 * is filled on the UI thread. A failed fetch shows a connection toast instead, and the spinner is
 * dismissed in both cases.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Caldalor.Core;

namespace Caldalor.Droid
{
	public class AgendaFragment : Fragment
	{
		Context context;
		ProgressDialog LoadingOverlay;
		View view;

		public AgendaFragment (Context c)
		{
			context = c;
		}

		public AgendaFragment ()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var inflatedView = inflater.Inflate (Caldalor.Droid.Resource.Layout.fragment_main, container, false);
			// Android recreates a fragment through the parameterless constructor; its context is then the activity.
			context = context ?? Activity;
			this.view = inflatedView;

			LoadingOverlay = new ProgressDialog (this.context);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (Resources.GetString (Resource.String.loadingEvents));
			LoadingOverlay.SetCancelable (false);
			LoadingOverlay.Show ();

			// FetchEvents is async void, so the view is returned at once while the fetch keeps
			// running. view and LoadingOverlay must already be set before this call.
			this.FetchEvents ();
			return view;
		}

		async void FetchEvents ()
		{
			Dictionary<int, Event> myEvents = null;

			try {
				// A failed query throws when events.Result is read, even in the sort fallback, so
				// the fault reaches the outer catch through this await.
				await ((ApplicationState)this.Activity.Application).Person.Events (null).ContinueWith (events => {
					myEvents = new Dictionary<int, Event> ();

					System.Collections.Generic.IEnumerable<Event> SortedEvents = null;

					try {
						// ToList runs the ordering here, so a failure falls back to the fetched order.
						SortedEvents = (from evt in events.Result orderby evt.When select evt).ToList ();
					} catch {
						Console.WriteLine ("some event doens't exist anymore -- ordering not possible");
						SortedEvents = events.Result;
					}

					// Keys count up from 0 in the order just chosen, so the earliest event gets
					// key 0.
					int i = 0;
					foreach (var evt in SortedEvents) {
						try {
							myEvents.Add (i++, evt);
						} catch {
							Console.WriteLine ("some event doens't exist anymore");
						}
					}
				});

				this.Activity.RunOnUiThread (() => DrawEvents (myEvents));
			} catch (Exception ex) {
				Console.WriteLine ("SHIT'S BROKEN: " + ex);
				Toast.MakeText (this.context, this.context.Resources.GetString (Resource.String.ConnectionFail), ToastLength.Long).Show ();
			}

			this.LoadingOverlay.Dismiss ();
		}

		void DrawEvents (Dictionary<int, Event> evts)
		{
			var gridview = view.FindViewById<GridView> (Resource.Id.iconsList);
			gridview.Adapter = new EventsAdapter (context, evts);
			// Top padding is the action bar height plus 10 pixels, so a 56-pixel bar gives 66.
			gridview.SetPadding (20, this.Activity.ActionBar.Height + 10, 0, 10);
		}
	}
}
