/*
 * Shows the signed-in person's favorite people in a grid. OnCreateView inflates the layout, shows
 * a modal spinner and starts FetchPeople. FetchPeople awaits the favorites query, collects each
 * favorite's target person into a position-keyed dictionary, and hands it to DrawPeople on the UI
 * thread. The spinner is dismissed once the await ends, whether it succeeded or failed.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Caldalor.Core;

namespace Caldalor.Droid
{
	public class FavoritesFragment : Fragment
	{
        private Context context;
        private ProgressDialog LoadingOverlay;
        private View view;
        public FavoritesFragment(Context c)
        {
            context = c;
        }

        public FavoritesFragment()
        {
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = inflater.Inflate(Resource.Layout.FavoritesFragment, container, false);
            // Android recreates a fragment through the parameterless constructor; its context is then the activity.
            context = context ?? Activity;

            LoadingOverlay = new ProgressDialog(context);
            LoadingOverlay.Indeterminate = true;
            LoadingOverlay.SetProgressStyle(ProgressDialogStyle.Spinner);
            LoadingOverlay.SetMessage(Resources.GetString(Resource.String.loadingMessage));
            // Not cancelable, so the user waits until FetchPeople dismisses it.
            LoadingOverlay.SetCancelable(false);
            LoadingOverlay.Show();

            FetchPeople();

            return view;
        }

        private async void FetchPeople() {
            Dictionary<int, Person> People = null;
            try
            {
                // The continuation reads people.Result, so a failed query throws inside it; that
                // surfaces through this await into the catch below, which shows a toast.
                await ((ApplicationState)Activity.Application).Person.Favorites().ContinueWith(
                    (people) => {
                    People = new Dictionary<int, Person>();
                    int i = 0;
                    // Keys are a running counter starting at 0, matching the positions the grid
                    // adapter is indexed by.
                    foreach (Favorite favorite in people.Result) {
                        try
                        {
                            People.Add(i++, favorite.To.Value);
                        }
                        catch
                        {
                            //Person ("To" person) doesn't exist anymore
                            Console.WriteLine("some person doens't exist anymore");
                        }
                    }
                    // Grid views may only be changed on the UI thread, while the continuation may
                    // run elsewhere.
                    Activity.RunOnUiThread(() => DrawPeople(People));
                });
            } 
            catch (System.Exception e)
            {
                Console.WriteLine("SHIT'S BROKEN: " + e);
                Toast.MakeText(context, context.Resources.GetString(Resource.String.login_fail_msg), ToastLength.Long).Show();
            }
            LoadingOverlay.Dismiss();
        }

        private void DrawPeople(Dictionary<int, Person> ppl)
        {
            GridView peopleGridView = (GridView)view.FindViewById(Resource.Id.people_grid_view);
            peopleGridView.Adapter = new PeopleAdapter(context, ppl);

            // Top padding equal to the action bar height keeps the first row from sitting under
            // the bar.
            peopleGridView.SetPadding(0, Activity.ActionBar.Height,0,0);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }
	}
}
