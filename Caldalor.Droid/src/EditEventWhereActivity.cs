/*
 * Lets the user change where the chosen event takes place, using the shared event held by the
 * application state. OnCreate sets up the map, fills the address from a reverse lookup of the
 * event's coordinates and shows the stored venue name. Pressing Done in either text field searches
 * venues by name in the background and offers the results in a single-choice dialog. Choosing one
 * moves the map and refills the address. Validate copies the chosen venue into the event, uploads
 * it, and puts back the old name and location if the upload fails.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Locations;
using Android.Gms.Location;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using System.IO;
using System.Collections.Generic;
using Caldalor.Core;
using System.Threading;
using Kinvey.Core;
using Path = System.IO.Path;
using Kinvey;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json;
using System.Timers;

namespace Caldalor.Droid
{
  [Activity (Label = "EditEventWhenActivity", Icon = "@drawable/events", ScreenOrientation = ScreenOrientation.Portrait)]
  [MetaData ("android.support.PARENT_ACTIVITY", Value="caldalor.droid.EditEventActivity")]
  public class EditEventWhereActivity : Activity
  {
    /// <summary>
    /// A single spinner dialog is reused for both the venue search and the save, so it is shown and
    /// dismissed in pairs.
    /// </summary>
    ProgressDialog LoadingOverlay;
    GoogleMap Map;
    EditText AddressInput;
    EditText VenueInput;
    /// <summary>
    /// Only this field declaration uses the name; VenueSaved builds its own local Location with the
    /// same name.
    /// </summary>
    Location VenueCoords;
    /// <summary>
    /// Holds the latest search results in the same order as the names in the dialog, so a tapped
    /// index maps straight to a venue.
    /// </summary>
    List<VenueResults> VenueResult;
    /// <summary>
    /// Stays null until a search succeeds; Validate only changes the venue name and coordinates
    /// when it is set.
    /// </summary>
    VenueResults VenueChosen;
    IMenuItem PeopleFavoritesAction;
    IMenuItem PeopleFilterAction;
    IMenuItem EventFilterAction;
    IMenuItem EventAgendaAction;
    IMenuItem EventCreateAction;
    IMenuItem AgendaEventAction;
    IMenuItem MessageSendAction;
    IMenuItem PeopleToggleAction;
    IMenuItem EventToggleAction;
    IMenuItem FavoritesPeopleAction;

    protected override void OnCreate (Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      SetContentView(Resource.Layout.edit_event_where);
      Title = ((ApplicationState)Application).EventChosen.Title;

      ActionBar.SetBackgroundDrawable (((ApplicationState)Application).ActionBarBackground);

      ActionBar.SetDisplayHomeAsUpEnabled(true);
      ActionBar.SetHomeButtonEnabled(true);

      LoadingOverlay = new ProgressDialog (this);
      LoadingOverlay.Indeterminate = true;
      LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
      LoadingOverlay.SetMessage (Resources.GetString (Resource.String.fetch_venue_loading_message));
      // Not cancelable, so the user cannot dismiss it while a search or upload is still running.
      LoadingOverlay.SetCancelable (false);

      var gmap = FragmentManager.FindFragmentById(Resource.Id.SingleEventMap) as MapFragment;
      // The map comes from the layout's MapFragment; buildings, indoor maps, zoom buttons and the
      // compass are switched off.
      Map = gmap.Map;
      Map.MyLocationEnabled = true;
      Map.BuildingsEnabled = false;
      Map.SetIndoorEnabled (false);
      Map.UiSettings.ZoomControlsEnabled = false;
      Map.UiSettings.CompassEnabled = false;

      AddressInput = FindViewById<EditText>(Resource.Id.addressText);
      VenueInput = FindViewById<EditText>(Resource.Id.venueText);
      var save = FindViewById<Button> (Resource.Id.save);
      // Both fields share one handler, which searches with the text of whichever field sent the
      // action.
      VenueInput.EditorAction += HandleVenueEditorAction;
      AddressInput.EditorAction += HandleVenueEditorAction;
      save.Click += Validate;

      Location eventCoords = new Location ("gps");
      eventCoords.Latitude = ((ApplicationState)Application).EventChosen.Location.Latitude;
      eventCoords.Longitude = ((ApplicationState)Application).EventChosen.Location.Longitude;
      // The address shown is looked up from the stored coordinates rather than stored with the
      // event.
      AddressInput.Text = UserHelpers.GetAddressFromCoord (this, eventCoords);
      VenueInput.Text = ((ApplicationState)Application).EventChosen.LocationName;
    }
      
    /// <summary>
    /// The address field must be non-empty; with no venue chosen, the event is uploaded again
    /// without changes to where it is.
    /// </summary>
    async void Validate (object sender, EventArgs e)
    {
      if (!String.IsNullOrEmpty (AddressInput.Text)) {
        LoadingOverlay.Show ();
        var oldName = ((ApplicationState)Application).EventChosen.LocationName;
        var oldLocation = ((ApplicationState)Application).EventChosen.Location;
        if (VenueChosen != null) {
          ((ApplicationState)Application).EventChosen.LocationName = VenueChosen.Name;
          // The array is built as longitude, then latitude before it is passed to KinveyLocation.
          double[] Coords = new double[] { VenueChosen.Location.Coordinate.Lng, VenueChosen.Location.Coordinate.Lat };
          ((ApplicationState)Application).EventChosen.Location = new KinveyLocation (Coords);
        }
        try {
          await ((ApplicationState)Application).EventChosen.Update();
          AndroidService.NavigateUp (this, false);
        }
        catch {
          ((ApplicationState)Application).EventChosen.LocationName = oldName;
          ((ApplicationState)Application).EventChosen.Location = oldLocation;
          Toast.MakeText (this, Resources.GetString (Resource.String.network_error), ToastLength.Long).Show ();
        }
        // Runs after both success and failure, so the spinner is closed in either case.
        LoadingOverlay.Dismiss ();
      } else {
        // An empty address gets the same missing-value message that the time screen uses.
        Toast.MakeText (this, Resources.GetString (Resource.String.validate_missing_times), ToastLength.Long).Show ();
      }
    }

    public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
    {
      if (keyCode == Keycode.Back) {
        AndroidService.NavigateUp (this, false);
        return true;
      }

      return base.OnKeyDown (keyCode, e);
    }

    void HandleVenueEditorAction (object sender, TextView.EditorActionEventArgs e)
    {
      // Other IME actions are left unhandled so the default behaviour still applies.
      e.Handled = false;
      if (e.ActionId == Android.Views.InputMethods.ImeAction.Done) {
        LoadingOverlay.Show ();
        // The search runs on a thread-pool thread; every view change below goes through
        // RunOnUiThread.
        ThreadPool.QueueUserWorkItem (async o => {
          AndroidService.HideKeyboard ((TextView)sender, this);
          try {
            // Spaces become '+' so that a name such as "city hall" is sent as "city+hall".
            var result = await UserHelpers.GetVenueListFromName (((TextView)sender).Text.Replace (" ", "+"));
            VenueResult = result.results;
            // The first result is preselected so that Save in the dialog works without a tap; an
            // empty list throws here and ends up in the catch, which shows the empty-venue
            // message.
            VenueChosen = result.results [0];
            var venueArray = new List<string> ();
            for (var i = 0; i < this.VenueResult.Count; i++) {
              venueArray.Add (this.VenueResult [i].Name);
            }
            RunOnUiThread (() => {
              LoadingOverlay.Dismiss ();
              AlertDialog.Builder alert = new AlertDialog.Builder (this);
              alert.SetTitle (Resources.GetString (Resource.String.choose_venue_title));
              // Item 0 is checked to match the preselection above.
              alert.SetSingleChoiceItems (venueArray.ToArray (), 0, VenueClicked);
              alert.SetPositiveButton (Resource.String.save, VenueSaved);
              alert.Show ();
            });
          } catch (Exception error) {
            System.Console.WriteLine(error);
            RunOnUiThread (() => {
              LoadingOverlay.Dismiss ();
              Toast.MakeText (this, Resources.GetString (Resource.String.empty_venue_message), ToastLength.Long).Show();
            });
          }
        });

        // Set at once, before the background search has finished.
        e.Handled = true;
      }
    }

    void VenueClicked (object sender, DialogClickEventArgs e)
    {
      // Which is the index of the tapped row, the same position in VenueResult.
      VenueChosen = VenueResult [e.Which];
    }

    /// <summary>
    /// Runs when the dialog's Save is pressed and uses whichever venue was last selected.
    /// </summary>
    void VenueSaved (object sender, DialogClickEventArgs e)
    {
      ((AlertDialog)sender).Dismiss ();
      Location VenueCoords = new Location ("gps");
      VenueCoords.Latitude = VenueChosen.Location.Coordinate.Lat;
      VenueCoords.Longitude = VenueChosen.Location.Coordinate.Lng;
      AddressInput.Text = UserHelpers.GetAddressFromCoord (this, VenueCoords);

      var map_coords = new LatLng (VenueChosen.Location.Coordinate.Lat, VenueChosen.Location.Coordinate.Lng);
      // Zoom 18 gives a close street-level view centred on the venue.
      var camPos = CameraPosition.InvokeBuilder ()
        .Target (map_coords)
        .Zoom (18)
        .Build ();
      var camUpdate = CameraUpdateFactory.NewCameraPosition (camPos);
      Map.MoveCamera (camUpdate);
      var markerOptions = new MarkerOptions ();
      markerOptions.SetPosition (map_coords);
      markerOptions.SetTitle (VenueChosen.Name);
      // The marker title shows the venue name.
      Map.AddMarker (markerOptions);
    }

    /// <summary>
    /// No item is told apart here, so the home button and any visible menu item all navigate up.
    /// </summary>
    public override bool OnOptionsItemSelected (IMenuItem item)
    {
      AndroidService.NavigateUp (this, false);
      return base.OnOptionsItemSelected (item);
    }

    /// <summary>
    /// The same Main menu as on the other edit screens, with each item kept so OnPrepareOptionsMenu
    /// can hide it.
    /// </summary>
    public override bool OnCreateOptionsMenu (IMenu menu)
    {
      MenuInflater.Inflate(Resource.Menu.Main, menu);

      EventFilterAction = menu.FindItem (Resource.Id.Action_Filter);
      EventAgendaAction = menu.FindItem (Resource.Id.Action_Agenda);
      EventCreateAction = menu.FindItem (Resource.Id.Action_Create);
      AgendaEventAction = menu.FindItem (Resource.Id.Action_ReturnEvent);
      PeopleFilterAction = menu.FindItem (Resource.Id.Action_Filter);
      PeopleFavoritesAction = menu.FindItem (Resource.Id.Action_Favorites);
      FavoritesPeopleAction = menu.FindItem (Resource.Id.Action_Return);
      MessageSendAction = menu.FindItem (Resource.Id.Action_Send);
      PeopleToggleAction = menu.FindItem (Resource.Id.Action_PeoplePage);
      EventToggleAction = menu.FindItem (Resource.Id.Action_EventPage);

      MessageSendAction.SetVisible (false);

      return base.OnCreateOptionsMenu(menu);
    }

    /// <summary>
    /// Relies on the fields from OnCreateOptionsMenu, which Android runs first; it leaves only
    /// MessageSendAction's visibility unset here.
    /// </summary>
    public override bool OnPrepareOptionsMenu (IMenu menu)
    {
      EventFilterAction.SetVisible (false);
      EventAgendaAction.SetVisible (false);
      EventCreateAction.SetVisible (false);
      AgendaEventAction.SetVisible (false);
      PeopleFilterAction.SetVisible (false);
      PeopleFavoritesAction.SetVisible (false);
      FavoritesPeopleAction.SetVisible (false);
      PeopleToggleAction.SetVisible (false);
      EventToggleAction.SetVisible (false);

      return base.OnPrepareOptionsMenu(menu);
    }
  }
}
