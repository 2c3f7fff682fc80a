/*
 * Loads up to 200 events matching the person's event constraints and shows them in the event grid,
 * with a spinner the user cannot cancel while loading. The sort order follows the person's
 * eventsByPopularity setting: most attendees first when it is set, otherwise by date. Sorted
 * events are keyed 0, 1, 2… by position before EventsAdapter gets them. A failed fetch shows a
 * connection toast, and the spinner is dismissed whether the fetch succeeds or fails.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Kinvey.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Caldalor.Core;

namespace Caldalor.Droid
{
	public class EventsFragment : Fragment
	{
		Context context;
		ProgressDialog LoadingOverlay;
		View view;

		public EventsFragment (Context c)
		{
			context = c;
		}

		public EventsFragment ()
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

			this.FetchEvents ();
			return view;
		}

		async void FetchEvents ()
		{
			KinveyModifiers<Event> m;
			m = new KinveyModifiers<Event> ();
			// Only the first page is requested: at most 200 events, starting at offset 0.
			m.Limit = 200;
			m.Skip = 0;

			var constraints = ((ApplicationState)this.context.ApplicationContext).Person.GetEventConstraints ();

			Dictionary<int, Event> myEvents = null;

			try {
				await Event.All (constraints, m).ContinueWith (events => {
					myEvents = new Dictionary<int, Event> ();

					System.Collections.Generic.IEnumerable <Event>SortedEvents = null;

					try {
						// this is a custom setting
						if (((ApplicationState)this.Activity.Application).Person.eventsByPopularity) {
							// sort by popularity
							SortedEvents = from evt in events.Result orderby evt.Attendee_Count select evt;
							// OrderBy is ascending and stable, so reversing puts the most
							// attendees first and leaves ties in reverse fetched order; counts 3,
							// 10, 7 become 10, 7, 3. ToList forces both steps to run inside the
							// try.
							SortedEvents = SortedEvents.Reverse ().ToList ();
						} else {
							// sort by date
							SortedEvents = (from evt in events.Result orderby evt.When select evt).ToList ();
						}
					} catch {
						Console.WriteLine ("some event doens't exist anymore -- ordering not possible");
						SortedEvents = events.Result;
					}

					int i = 0;
					foreach (var evt in SortedEvents) {
						try {
							myEvents.Add (i++, evt);
						} catch {
							Console.WriteLine ("some event doens't exist anymore");
						}
					}
				});

				// DrawEvents touches the grid, so it is posted to the UI thread. A failed fetch
				// never reaches it.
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
			gridview.SetPadding (20, this.Activity.ActionBar.Height + 10, 0, 10);
		}
	}
}
