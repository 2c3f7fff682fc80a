/*
 * Hosts the app's main screen: a navigation drawer whose rows swap fragments into one content
 * frame, an action bar whose buttons change with the page, and a location listener. SelectItem is
 * the hub: it builds the page's fragment, sets the Show flags, records the page in the shared
 * ApplicationState, and calls InvalidateOptionsMenu so that OnPrepareOptionsMenu applies those
 * flags to the menu items found in OnCreateOptionsMenu. Location updates are registered in
 * OnResume every 2 minutes, switched to every 5 minutes in OnPause, and removed in OnDestroy. Each
 * fix is written onto the signed-in Person and pushed on a thread-pool thread.
 * EventTypeFilterAdapter draws one square on/off glyph for each event type.
 */
using System;
using System.Threading;

using Android.Locations;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V4.App;

using Android.Runtime;
using Android.Support.V4.Widget;
using Caldalor.Core;
using Kinvey.Core;
using AlertDialog = Android.App.AlertDialog;
using Fragment = Android.App.Fragment;

namespace Caldalor.Droid
{
	/// <summary>
	/// SingleTask keeps a single instance in its task, so launching it again delivers the intent to
	/// OnNewIntent instead of creating a second drawer screen.
	/// </summary>
	[Activity(Label = "Wingma'am", Icon = "@drawable/events", LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait)]
	public class DrawerMenuActivity : FragmentActivity, ILocationListener
    {
        DrawerLayout _drawer;
        MyActionBarDrawerToggle _drawerToggle;
        ListView _drawerList;
        string _title = "";

        /// <summary>
        /// Drawer labels from the menuItems string array; an index here is the same position
        /// SelectItem switches on.
        /// </summary>
        string[] _menuItems;

        /// <summary>
        /// Menu item handles are filled in OnCreateOptionsMenu and are null until the menu has been
        /// inflated.
        /// </summary>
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
        /// <summary>
        /// Set per page by SelectItem and read in OnPrepareOptionsMenu to decide which action-bar
        /// buttons are visible.
        /// </summary>
        bool ShowPeopleActions;
        bool ShowEventActions;
        bool ShowAgendaActions;
        bool ShowToggleActions;
        bool ShowFavoritesActions;

        /// <summary>
        /// The fragment now shown; the toggle buttons check its type to decide whether to switch
        /// pages.
        /// </summary>
        Fragment fragment;

        LocationManager LocationMgr;
        string LocationPrvdr;
        /// <summary>
        /// Reused by every GetBestProvider call so that foreground and background registrations
        /// pick a provider with the same criteria.
        /// </summary>
        Criteria locationCriteria;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LocationMgr = GetSystemService(Context.LocationService) as LocationManager;
            locationCriteria = new Criteria();
            locationCriteria.Accuracy = Accuracy.Coarse;
            locationCriteria.PowerRequirement = Power.High;
            // The result can be null when no enabled provider matches; SetUpdateInterval looks the
            // provider up again and handles that case.
            LocationPrvdr = LocationMgr.GetBestProvider(locationCriteria, true);
            ShowPeopleActions = false;
            ShowEventActions = false;
            ShowAgendaActions = false;
            ShowToggleActions = false;
            ShowFavoritesActions = false;

            SetContentView(Resource.Layout.DrawerMenuLayout);

            _title = Title;
            _menuItems = Resources.GetStringArray(Resource.Array.menuItems);

            // Get our UI controls from the loaded layout:
            _drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _drawerList = FindViewById<ListView>(Resource.Id.left_drawer);
            _drawer.SetDrawerShadow(Resource.Drawable.drawer_shadow, (int)GravityFlags.Start);

            // set up the drawer's list view with items and click listener
            _drawerList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.DrawerItemLayout, Resource.Id.text_item_name, _menuItems);
            _drawerList.ItemClick += (sender, args) => SelectItem(args.Position);

            // Queued on the UI thread so the icons are set after this creation pass, once the list
            // has child rows; GetChildAt only returns rows that already exist.
            _drawerList.Post(DrawDrawerIcons);

            //enable ActionBar app icon to behave as action to toggle nav drawer
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetHomeButtonEnabled(true);

            // The background drawable is shared through ApplicationState so other activities can
            // show the same action bar.
            ActionBar.SetBackgroundDrawable(((ApplicationState)Application).ActionBarBackground);
            ActionBar.Title = "";
            ActionBar.SetLogo(Resource.Drawable.dot_disabled);


            _drawerToggle = new MyActionBarDrawerToggle(this, _drawer, Resource.Drawable.menu_button_256, 
                                                        Resource.String.drawer_open, 
                                                        Resource.String.drawer_close);

            //set the drawer toggle as the DrawerListener
            _drawer.SetDrawerListener(_drawerToggle);
            if (((ApplicationState)Application).Person == null)
            {
                // With no signed-in person, position 7 clears any stored login info and shows the
                // sign-in fragment.
                SelectItem(7);
            }
            else
            {
                // Otherwise the last page chosen, kept in ApplicationState, is restored.
                SelectItem(((ApplicationState)Application).PageSaver);
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Reached when the single instance is brought back, for example after
            // SafeCommunityActivity sets PageSaver and navigates up; the saved page is shown
            // again.
            SelectItem(((ApplicationState)Application).PageSaver);
        }

        /// <summary>
        /// Switches the content to the page at a drawer position (0 to 8, plus 9 for the new-event
        /// flow), then updates menu visibility, title, logo and drawer selection. The position is
        /// saved first so OnCreate and OnNewIntent can restore it later.
        /// </summary>
        public void SelectItem(int position)
        {
            // -1 means no page-specific logo, and dot_enabled is used further down.
            int ActionBarLogo = -1;
            bool showActionBar = true;
            ((ApplicationState)Application).PageSaver = position;
            ((ApplicationState)Application).ActionBarHeight = ActionBar.Height;
            fragment = null;

            switch (position)
            {
                case 0://People
                    fragment = new PeopleFragment(this);
                    ShowPeopleActions = true;
                    ShowEventActions = false;
                    ShowAgendaActions = false;
                    ShowToggleActions = true;
                    ShowFavoritesActions = false;
                    ActionBarLogo = -1;
                    break;
                case 1://Events
                    fragment = new EventsFragment(this);
                    ShowPeopleActions = false;
                    ShowEventActions = true;
                    ShowAgendaActions = false;
                    ShowToggleActions = true;
                    ShowFavoritesActions = false;
                    ActionBarLogo = -1;
                    break;
                case 2://Profile
                    fragment = new ProfileFragment(this, false);
                    ShowPeopleActions = false;
                    ShowEventActions = false;
                    ShowAgendaActions = false;
                    ShowToggleActions = true;
                    ShowFavoritesActions = false;
                    ActionBarLogo = Resource.Drawable.noun_project_22469;
                    break;
                case 3://Agenda
                    fragment = new AgendaFragment(this);
                    ShowPeopleActions = false;
                    ShowEventActions = true;
                    ShowAgendaActions = true;
                    ShowToggleActions = true;
                    ShowFavoritesActions = false;
                    ActionBarLogo = -1;
                    break;
                case 4://Messages
                    fragment = new MessagesFragment(this);
                    ShowPeopleActions = false;
                    ShowEventActions = false;
                    ShowAgendaActions = false;
                    ShowToggleActions = false;
                    ShowFavoritesActions = false;
                    ActionBarLogo = Resource.Drawable.noun_project_34165;
                    break;
                case 5://Settings
                    fragment = new SettingsFragment(this);
                    ShowPeopleActions = false;
                    ShowEventActions = false;
                    ShowAgendaActions = false;
                    ShowToggleActions = false;
                    ShowFavoritesActions = false;
                    ActionBarLogo = Resource.Drawable.settings;
                    break;
                case 6://Safe Community
                    fragment = new SafetyFragment(this);
                    ShowPeopleActions = false;
                    ShowEventActions = false;
                    ShowAgendaActions = false;
                    ShowToggleActions = false;
                    ShowFavoritesActions = false;
                    ActionBarLogo = Resource.Drawable.safety;
                    break;
                case 7://Sign Out
                    ((ApplicationState)Application).LogOutAndClearInfo();
                    fragment = new SignInFragment(this);
                    showActionBar = false;
                    ActionBarLogo = -1;
                    break;
                case 8://Favorites
                    fragment = new FavoritesFragment(this);
                    ShowPeopleActions = true;
                    ShowEventActions = false;
                    ShowAgendaActions = false;
                    ShowToggleActions = true;
                    ShowFavoritesActions = true;
                    ActionBarLogo = -1;
                    break;
                // Case 9 leaves the Show flags at their previous values and keeps ActionBarLogo at
                // -1.
                case 9://NewEventName, which isn't in the nav drawer
                    fragment = new NewEventNameFragment(this);
                    showActionBar = false;
                    break;
            }
            var ft =FragmentManager.BeginTransaction();
            ft.Replace(Resource.Id.content_frame, fragment);
            // Each page change is pushed on the fragment back stack, so Back returns to the
            // previous page's fragment.
            ft.AddToBackStack(null);
            ft.Commit();

            // Makes Android call OnPrepareOptionsMenu again, which applies the Show flags just
            // set.
            InvalidateOptionsMenu();

            //update selected item and title
            _drawerList.SetItemChecked(position, true);
            _drawer.CloseDrawer(_drawerList);
            // Positions without a drawer label, such as 9 when the array is shorter, keep the
            // previous title.
            if (_menuItems.Length > position)
                ActionBar.Title = _title = _menuItems[position];
            if (showActionBar)
            {
                ActionBar.Show();
            }
            else
            {
                ActionBar.Hide();
            }
            if (ActionBarLogo != -1)
                ActionBar.SetLogo(ActionBarLogo);
            else
                ActionBar.SetLogo(Resource.Drawable.dot_enabled);
            if (((ApplicationState)Application).Person != null)
            {
                // The unread count is only fetched for a signed-in person, since
                // UpdateMessageCount reads Person.
                _drawerList.Post(UpdateMessageCount);
            }
            
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            // Asks the managed runtime for an immediate collection when Android reports memory
            // pressure.
            System.GC.Collect();
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Aligns the drawer-toggle icon with the drawer's open or closed state after any
            // restored state has been applied.
            _drawerToggle.SyncState();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            _drawerToggle.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Gives the first two drawer rows their own icons in place of whatever the row layout
        /// shows by default.
        /// </summary>
        private void DrawDrawerIcons()
        {
            View newEventView, profileView;
            newEventView = _drawerList.GetChildAt(0);
            profileView = _drawerList.GetChildAt(1);
            var NewEventButton = newEventView.FindViewById<ImageView>(Resource.Id.text_item_icon);
            var profileButton = profileView.FindViewById<ImageView>(Resource.Id.text_item_icon);
            NewEventButton.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.new_event));
            profileButton.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.man));
        }

        /// <summary>
        /// Writes the unread-message count onto drawer row 4. With 3 unread, the row reads the
        /// fourth-index menu label followed by " (3)"; with 0 it shows the plain label.
        /// </summary>
        private void UpdateMessageCount()
        {
            View view = _drawerList.GetChildAt(4);
            TextView msg_text = view.FindViewById<TextView>(Resource.Id.text_item_name);

            // The network call runs on a pool thread; the TextView is only changed inside
            // RunOnUiThread, because Android views must be touched on the UI thread.
            ThreadPool.QueueUserWorkItem(async o =>
            {
                //It crashed at one point, apparently because it didn't have internet ---> try/catch
                try
                {
                    int unreadMessages = await ((ApplicationState)Application).Person.GetUnreadMessages();
                    RunOnUiThread(() =>
                        msg_text.Text = Resources.GetStringArray(Resource.Array.menuItems)[4] + (unreadMessages != 0 ? " (" + unreadMessages + ")" : ""));
                } catch { }
            });
        }
		
		/// <summary>
		/// Captures the action items so the Show flags can toggle them later; the message-send item
		/// is always hidden on this screen.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.ActionMenu, menu);

			EventFilterAction = menu.FindItem(Resource.Id.events_filter_action);
            EventAgendaAction = menu.FindItem(Resource.Id.event_agenda_action);
            EventCreateAction = menu.FindItem(Resource.Id.event_create_action);
            AgendaEventAction = menu.FindItem(Resource.Id.agenda_event_action);
            PeopleFilterAction = menu.FindItem(Resource.Id.people_filter_action);
            PeopleFavoritesAction = menu.FindItem(Resource.Id.people_favorite_action);
            FavoritesPeopleAction = menu.FindItem(Resource.Id.favorites_people_action);
            MessageSendAction = menu.FindItem(Resource.Id.person_message_action);
            PeopleToggleAction = menu.FindItem(Resource.Id.people_toggle);
            EventToggleAction = menu.FindItem(Resource.Id.events_toggle);
            MessageSendAction.SetVisible(false);
			
			return base.OnCreateOptionsMenu(menu);
		}
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // First pass: each button follows its group flag.
            PeopleFilterAction.SetVisible(ShowPeopleActions);
            PeopleFavoritesAction.SetVisible(ShowPeopleActions);
            FavoritesPeopleAction.SetVisible(ShowFavoritesActions);
            EventFilterAction.SetVisible(ShowEventActions);
            EventAgendaAction.SetVisible(ShowEventActions);
            EventCreateAction.SetVisible(ShowEventActions);
            AgendaEventAction.SetVisible(ShowAgendaActions);
            PeopleToggleAction.SetVisible(ShowToggleActions);
            EventToggleAction.SetVisible(ShowToggleActions);

            // The agenda shortcut shows only on the Events page. On the Agenda page both flags are
            // true, so it is hidden and AgendaEventAction offers the way back.
            if (ShowEventActions == true && ShowAgendaActions == false)
            {
                EventAgendaAction.SetVisible(true);
            }
            else
            {
                EventAgendaAction.SetVisible(false);
            }

            // Likewise the favorites shortcut shows only on People; on Favorites,
            // FavoritesPeopleAction replaces it.
            if (ShowPeopleActions == true && ShowFavoritesActions == false)
            {
                PeopleFavoritesAction.SetVisible(true);
            }
            else
            {
                PeopleFavoritesAction.SetVisible(false);
            }

            return base.OnPrepareOptionsMenu(menu);
        }
		//built-in action buttons on the right side
		public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The drawer toggle consumes the home/app-icon tap that opens and closes the drawer.
            if (_drawerToggle.OnOptionsItemSelected(item))
                return true;
            // Any other action also refreshes the unread count on the drawer.
            UpdateMessageCount();

			Intent intent;
            switch (item.ItemId) {
                case Resource.Id.events_filter_action:
                    intent = new Intent(this, typeof(FilterEventsActivity));
                    // Request code 0 is the one OnActivityResult checks before reloading a page.
                    StartActivityForResult (intent, 0);
                    return base.OnOptionsItemSelected (item);
                case Resource.Id.event_agenda_action:
                    SelectItem(3);
                    return base.OnOptionsItemSelected (item);
                case Resource.Id.event_create_action:
                    SelectItem(9);
                    return base.OnOptionsItemSelected (item);
                case Resource.Id.people_filter_action:
                    intent = new Intent (this, typeof(FilterPeopleActivity));
                    StartActivityForResult (intent, 0);
                    return base.OnOptionsItemSelected (item);
                case Resource.Id.people_favorite_action:
                    SelectItem(8);
                    return base.OnOptionsItemSelected (item);
                case Resource.Id.favorites_people_action:
                    SelectItem(0);
                    return base.OnOptionsItemSelected (item);
                case Resource.Id.agenda_event_action:
                    SelectItem(1);
                    return base.OnOptionsItemSelected (item);
                case Resource.Id.events_toggle:
                    // The toggle switches to Events only from outside the event pages; on Events
                    // or Agenda it does nothing.
                    if (fragment.GetType() != typeof(EventsFragment) && fragment.GetType() != typeof(AgendaFragment))
                        SelectItem(1);
                    return base.OnOptionsItemSelected (item);
                case Resource.Id.people_toggle:
                    if (fragment.GetType() != typeof(PeopleFragment) && fragment.GetType() != typeof(FavoritesFragment))
                        SelectItem(0);
                    return base.OnOptionsItemSelected (item);
            }
            return base.OnOptionsItemSelected (item);
		}

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
            // A filter screen asks for a reload by returning "RELOAD_MAIN_ACTIVITY" = "YES";
            // SENDER names the page to rebuild and defaults to 1 (Events) when it is missing.
            if (data != null && requestCode == 0 && data.GetStringExtra("RELOAD_MAIN_ACTIVITY") == "YES")
                SelectItem(data.GetIntExtra("SENDER", 1));
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Updates keep arriving while paused, but at the slower 5-minute background interval.
            SetUpdateInterval(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Location updates are only stopped for good when the activity is destroyed.
            LocationMgr.RemoveUpdates(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Catches a sign-out made elsewhere while paused; the type check avoids rebuilding the
            // sign-in page when it is already shown.
            if (((ApplicationState)Application).Person == null && !(fragment is SignInFragment))
            {
                this.SelectItem(7);
            }
            SetUpdateInterval(true);
        }

        /// <summary>
        /// Replaces the current location registration with one for the given state. Removing first
        /// means repeated calls never leave two registrations active.
        /// </summary>
        public void SetUpdateInterval(bool isInForeground)
        {
            LocationMgr.RemoveUpdates(this);
            LocationPrvdr = LocationMgr.GetBestProvider(locationCriteria, true);
            // GetBestProvider with enabledOnly true returns null when no enabled provider fits the
            // criteria; the user is then offered the location settings screen.
            if (LocationPrvdr != null)
            {
                // Minimum time is in milliseconds (2 * 60 * 1000 = 120000) and the minimum
                // distance is 10 metres, so both limits must be passed before a new fix is
                // delivered.
                if (isInForeground)//while using app or not
                    LocationMgr.RequestLocationUpdates(LocationPrvdr, 2 * 60 * 1000, 10, this);//2 minutes
                else
                    LocationMgr.RequestLocationUpdates(LocationPrvdr, 5 * 60 * 1000, 10, this);//5 minutes
            }
            else
            {

                var alertMessage = new AlertDialog.Builder(this).Create();
                alertMessage.SetTitle("No GPS signal");
                alertMessage.SetMessage("Couldn't connect to your phone's GPS device.  If your GPS is turned off, " +
                    "please go to settings and turn it on, the app doesn't work so good without it");
                alertMessage.SetButton("OK", (sender, e) =>
                {//dismiss the dialog
                    alertMessage.Dismiss();
                });
                alertMessage.SetButton2("Settings", (sender, e) =>
                {//go to settings
                    alertMessage.Dismiss();
                    var intent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");
                    StartActivity(intent);
                });
                alertMessage.Show();
            }
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            // Fixes are dropped when no one is signed in, since there is no Person to store them
            // on.
            if (((ApplicationState)Application).Person != null)
            {
                ((ApplicationState)Application).Person.Location = new KinveyLocation(new double[2] { location.Longitude, location.Latitude });
                ((ApplicationState)Application).Person.LastUpdate = DateTime.Now;
                UpdateUserLocation();
            }
        }

        /// <summary>
        /// Pushes the whole Person, including the location and LastUpdate just set, without
        /// blocking the UI thread.
        /// </summary>
        public void UpdateUserLocation()
        {
            if (((ApplicationState)Application).Person != null)
            {
                try
                {
                    ThreadPool.QueueUserWorkItem(async o =>
                    {
                        // A failed update waits for the next fix; it must not end the app.
                        try { await ((ApplicationState)Application).Person.Update(); } catch { }
                    });
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Spinner adapter showing one glyph per event type. The on and off arrays must run parallel to
    /// ApplicationState.EventTypes, because a position indexes all three.
    /// </summary>
    public class EventTypeFilterAdapter : BaseAdapter
    {
        private Context context;
        private Activity activity;
        private int GlyphSize;
        int[] TypeGlyphsOff;
        int[] TypeGlyphsOn;
       
        public EventTypeFilterAdapter(Context c, int[] on, int[] off)
        {
            context = c;
            activity = (Activity)c;
            TypeGlyphsOn = on;
            TypeGlyphsOff = off;
            // Each glyph is an eighth of the screen width; a 1080-pixel-wide screen gives
            // 135-pixel squares.
            GlyphSize = context.Resources.DisplayMetrics.WidthPixels/8;
        }

        public override int Count
        {
            get { return TypeGlyphsOff.Length; }
        }

        /// <summary>
        /// No item objects or ids are exposed; callers work from the position alone.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        /// <summary>
        /// Gets the view for a specific position in the EventType spinner
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageView view;
            if (convertView == null)
            {
                view = new ImageView(context);
                view.LayoutParameters = new AbsListView.LayoutParams(GlyphSize, GlyphSize);
                view.SetScaleType(ImageView.ScaleType.CenterCrop);
                view.SetPadding(0, 8, 0, 8);
            }
            else
            {
                view = (ImageView)convertView;
            }
            // The signed-in person's filter map, keyed by event type, picks the on or off glyph
            // for this row. A recycled view is only re-imaged, so a stale glyph never stays.
            if (((ApplicationState)activity.Application).Person.eventTypeFilter[((ApplicationState)activity.Application).EventTypes[position]])
            {
                view.SetImageResource(TypeGlyphsOn[position]);
            }
            else
            {
                view.SetImageResource(TypeGlyphsOff[position]);
            }
            return view;
        }

    }
}
