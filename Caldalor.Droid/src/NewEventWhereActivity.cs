/*
 * Takes the event built on earlier screens from ApplicationState.EventChosen and lets the member
 * search venues by pressing Done in either the venue field or the address field. A search runs on
 * a pool thread and fills VenueResult, which the choice dialog lists in the same order.
 * VenueClicked and VenueSaved then work from VenueResult and VenueChosen. Validate writes the
 * chosen venue's name and point onto the event, saves it, then saves an Attendee linking it to the
 * signed-in member. The shared EventIDRolodex gains the event's id only after both saves succeed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

using Kinvey.Core;

using Caldalor.Core;

namespace Caldalor.Droid
{
	/// <summary>
	/// Step 2 of a new event: its place, found with the venue search. Save stores the event, makes
	/// its creator its first attendee and opens the creator's event screen on it.
	/// </summary>
	[Activity (Label = "NewEventWhereActivity", Icon = "@drawable/events", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData ("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.NewEventWhenActivity")]
	public class NewEventWhereActivity : Activity
	{
		ProgressDialog LoadingOverlay;
		GoogleMap Map;
		EditText AddressInput;
		EditText VenueInput;
		/// <summary>
		/// The last search's venues, in the order the dialog shows them, so a row index from the
		/// dialog picks the same venue here.
		/// </summary>
		List<VenueResults> VenueResult;
		/// <summary>
		/// Null until a search returns; from then on it always holds a venue, because the first
		/// result is assigned before the dialog opens.
		/// </summary>
		VenueResults VenueChosen;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.NewEventWhere);
			ActionBar.Hide ();

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (Resources.GetString (Resource.String.fetch_venue_loading_message));
			LoadingOverlay.SetCancelable (false);

			var gmap = FragmentManager.FindFragmentById (Resource.Id.new_event_where_map) as MapFragment;
			Map = gmap.Map;
			Map.MyLocationEnabled = true;
			Map.UiSettings.ZoomControlsEnabled = false;
			Map.UiSettings.CompassEnabled = false;

			LinearLayout Progress = FindViewById<LinearLayout> (Resource.Id.new_event_where_progress);
			AddressInput = FindViewById<EditText> (Resource.Id.new_event_where_address_input);
			VenueInput = FindViewById<EditText> (Resource.Id.new_event_where_search);
			Button save = FindViewById<Button> (Resource.Id.new_event_where_next_button);
			Button GoBackButton = FindViewById<Button> (Resource.Id.new_event_where_back_button);

			foreach (ImageView Img in ImageService.DrawProgress (this, 2, 6)) {
				Progress.AddView (Img);
			}

			// Both fields share one handler, which searches the text of whichever field raised the
			// action.
			VenueInput.EditorAction += HandleVenueEditorAction;
			AddressInput.EditorAction += HandleVenueEditorAction;
			save.Click += Validate;
			GoBackButton.Click += (sender, e) => {
				AndroidService.NavigateUp (this, false);
			};
		}

		async void Validate (object sender, EventArgs e)
		{
			// A new event has no place yet, so one must be picked from the search.
			if (VenueChosen == null) {
				Toast.MakeText (this, Resources.GetString (Resource.String.LocationIsBlank), ToastLength.Long).Show ();
				return;
			}

			LoadingOverlay.Show ();
			Event newEvent = ((ApplicationState)Application).EventChosen;
			newEvent.LocationName = VenueChosen.Name;
			// The point is written as longitude then latitude, the reverse of the LatLng that
			// VenueSaved builds for the map.
			newEvent.Location = new KinveyLocation (new double[] { VenueChosen.Location.Coordinate.Lng, VenueChosen.Location.Coordinate.Lat });

			try {
				await newEvent.Save ();

				// Its creator attends it, as a join from the events list records it.
				KinveyReference<Event> eventReference = new KinveyReference<Event> ();
				// Read right after Save returns, so the event's id must already be set by then for
				// the attendee to point at it.
				eventReference.Id = newEvent.Id;
				KinveyReference<Person> personReference = new KinveyReference<Person> ();
				personReference.Id = ((ApplicationState)Application).Person.Id;
				Attendee attendee = new Attendee ();
				attendee.Event = eventReference;
				attendee.Person = personReference;
				await attendee.Save ();
				((ApplicationState)Application).EventIDRolodex.Add (newEvent.Id);

				LoadingOverlay.Dismiss ();
				Intent intent = new Intent (this, typeof(EditEventActivity));
				StartActivity (intent);
			} catch {
				LoadingOverlay.Dismiss ();
				Toast.MakeText (this, Resources.GetString (Resource.String.network_error), ToastLength.Long).Show ();
			}
		}

		void HandleVenueEditorAction (object sender, TextView.EditorActionEventArgs e)
		{
			// Cleared first so that any action other than Done falls through to the default
			// handling.
			e.Handled = false;
			if (e.ActionId == Android.Views.InputMethods.ImeAction.Done) {
				LoadingOverlay.Show ();
				ThreadPool.QueueUserWorkItem (async o => {
					AndroidService.HideKeyboard ((TextView)sender, this);
					try {
						// Spaces become plus signs before the lookup, so "blue note" is sent as
						// "blue+note".
						var result = await UserHelpers.GetVenueListFromName (((TextView)sender).Text.Replace (" ", "+"));
						VenueResult = result.results;
						// The first result is preselected, as the dialog checks item 0; an empty
						// list throws here and ends in the empty-venue toast.
						VenueChosen = result.results [0];
						var venueArray = new List<string> ();
						for (var i = 0; i < VenueResult.Count; i++) {
							venueArray.Add (VenueResult [i].Name);
						}
						// The dialog must be built on the UI thread. Its checked row 0 matches the
						// VenueChosen just set.
						RunOnUiThread (() => {
							LoadingOverlay.Dismiss ();
							AlertDialog.Builder alert = new AlertDialog.Builder (this);
							alert.SetTitle (Resources.GetString (Resource.String.choose_venue_title));
							alert.SetSingleChoiceItems (venueArray.ToArray (), 0, VenueClicked);
							alert.SetPositiveButton (Resource.String.save, VenueSaved);
							alert.Show ();
						});
					} catch (Exception error) {
						System.Console.WriteLine (error);
						RunOnUiThread (() => {
							LoadingOverlay.Dismiss ();
							Toast.MakeText (this, Resources.GetString (Resource.String.empty_venue_message), ToastLength.Long).Show ();
						});
					}
				});

				e.Handled = true;
			}
		}

		/// <summary>
		/// e.Which is the index of the checked row, which lines up with VenueResult.
		/// </summary>
		void VenueClicked (object sender, DialogClickEventArgs e)
		{
			VenueChosen = VenueResult [e.Which];
		}

		/// <summary>
		/// Shows the venue picked in the list: its address, and a marker where the map now looks.
		/// The event is stored only from Validate.
		/// </summary>
		void VenueSaved (object sender, DialogClickEventArgs e)
		{
			((AlertDialog)sender).Dismiss ();
			// This Location only carries the venue's coordinates into the address lookup; the
			// provider name is just a label.
			Location venueCoords = new Location ("gps");
			venueCoords.Latitude = VenueChosen.Location.Coordinate.Lat;
			venueCoords.Longitude = VenueChosen.Location.Coordinate.Lng;
			AddressInput.Text = UserHelpers.GetAddressFromCoord (this, venueCoords);
			VenueInput.Text = VenueChosen.Name;

			var map_coords = new LatLng (VenueChosen.Location.Coordinate.Lat, VenueChosen.Location.Coordinate.Lng);
			var camPos = CameraPosition.InvokeBuilder ()
				.Target (map_coords)
				.Zoom (18)
				.Build ();
			Map.MoveCamera (CameraUpdateFactory.NewCameraPosition (camPos));
			// Markers are added but never cleared, so each confirmed venue leaves its own marker
			// on the map.
			var markerOptions = new MarkerOptions ();
			markerOptions.SetPosition (map_coords);
			markerOptions.SetTitle (VenueChosen.Name);
			Map.AddMarker (markerOptions);
		}
	}
}
