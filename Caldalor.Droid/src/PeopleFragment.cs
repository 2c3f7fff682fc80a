/*
 * Loads people matching the current person's people constraints and shows them in a grid through
 * PeopleAdapter, with a spinner the user cannot cancel while loading. The page size comes from the
 * application's PeopleLoadAmount. Results keep the fetched order when peopleByNearest is set and
 * are otherwise sorted newest first by Created. People are keyed 0, 1, 2… by position and the grid
 * is filled on the UI thread. A failed load shows a connection toast, and the spinner is dismissed
 * either way.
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
using Caldalor.Core;

namespace Caldalor.Droid
{
	public class PeopleFragment : Fragment
	{
		Context context;
		ProgressDialog LoadingOverlay;
		View view;

		public PeopleFragment (Context c)
		{
			context = c;
		}

		public PeopleFragment ()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var inflatedView = inflater.Inflate (Caldalor.Droid.Resource.Layout.fragment_people, container, false);
			// Android recreates a fragment through the parameterless constructor; its context is then the activity.
			context = context ?? Activity;
			this.view = inflatedView;

			LoadingOverlay = new ProgressDialog (this.context);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (Resources.GetString (Resource.String.loadingPeople));
			LoadingOverlay.SetCancelable (false);
			LoadingOverlay.Show ();
			FetchPeople ();

			return view;
		}


		async void FetchPeople ()
		{
			KinveyModifiers<Person> m;
			m = new KinveyModifiers<Person> ();
			m.Limit = ((ApplicationState)this.context.ApplicationContext).PeopleLoadAmount;
			m.Skip = 0;

			Dictionary<int, Person> People = null;

			try {
				// The constraints are awaited inside the try, so a failure while building them
				// also ends in the connection toast.
				var constraints = await ((ApplicationState)context.ApplicationContext).Person.GetPeopleConstraints ();
				await Person.All (constraints, m).ContinueWith (people => {
					People = new Dictionary<int, Person> ();

					IEnumerable<Person> SortedPeople = people.Result;
					if (!((ApplicationState)this.Activity.Application).Person.peopleByNearest) {
						// This query is lazy; it only runs when the loop below enumerates it.
						SortedPeople = from person in SortedPeople orderby person.Created descending select person;
					}

					int i = 0;
					foreach (var person in SortedPeople) {
						try {
							People.Add (i++, person);
						} catch {
							Console.WriteLine ("some person doens't exist anymore");
						}
					}

					// Drawing is posted from inside the continuation, so a failed fetch, which
					// throws at people.Result above, never reaches it.
					this.Activity.RunOnUiThread (() => DrawPeople (People));
				});
			} catch (Exception ex) {
				Console.WriteLine ("SHIT'S BROKEN: " + ex);
				Toast.MakeText (this.context, this.context.Resources.GetString (Resource.String.ConnectionFail), ToastLength.Long).Show ();
			}

			this.LoadingOverlay.Dismiss ();
		}

		void DrawPeople (Dictionary<int, Person> ppl)
		{
			var gridview = view.FindViewById<GridView> (Resource.Id.gridview);
			gridview.Adapter = new PeopleAdapter (context, ppl);
			gridview.SetPadding (0, this.Activity.ActionBar.Height, 0, 0);
		}
	}
}
