/*
 * Shows the event stored in the shared application state as EventChosen, and lets the user join or
 * leave it, message the host, get directions, open its website and view its photos. OnCreate binds
 * the views, wires the handlers and fills the fixed fields through PopulateEventInfo. It then puts
 * a spinner in the attendee list and starts FetchAttendees, which loads attendee records in the
 * background and then, on the UI thread, calls DrawAttendees followed by DrawPhotos. Whether the
 * user attends is held both in IsAttending and in the shared EventIDRolodex collection of event
 * ids, and ToggleAttending changes both before redrawing the list. Before opening another screen,
 * the code pushes this activity onto the shared ParentActivityStack.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Kinvey.Core;
using Squareup.Picasso;
using UrlImageViewHelper;
using Caldalor.Core;


namespace Caldalor.Droid
{
    /// <summary>
    /// The screen is fixed to portrait, and the parent metadata names the drawer menu activity as
    /// this screen's parent.
    /// </summary>
    [Activity(Label = "Event Profile",
        Icon = "@drawable/events",
        ScreenOrientation= ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY",
              Value = "caldalor.droid.DrawerMenuActivity")]
    public class EventProfileActivity : Activity
    {
        /// <summary>
        /// A modal spinner. It is shown by the AttendingIndicator click just before ToggleAttending
        /// and dismissed at the end of ToggleAttending. It is not cancelable, so the user cannot
        /// start a second toggle while a save or delete is still running.
        /// </summary>
        ProgressDialog LoadingOverlay;
        TextView Weekday;
        TextView Hours;
        TextView Month;
        TextView Day;
        TextView EventTitle;
        TextView Location;
        TextView Description;
        TextView ShowMore;
        TextView AttendingCount;
        TextView Cost;
        TextView AgeRestriction;
        TextView Website;
        ImageView TypeGlyph;
        ImageView AttendingIndicator;
        ImageView DirectionsGlyph;
        ImageView MailGlyph;
        LinearLayout ActionsPanel;
        LinearLayout AttendingContainer;
        LinearLayout PhotoContainer;
        RelativeLayout PhotoLayout;
        /// <summary>
        /// Whether the full description is on screen. Only the ShowMore touch handler reads or
        /// flips it, and that handler exists only for descriptions longer than 140 characters.
        /// </summary>
        bool DescriptionExpanded;
        /// <summary>
        /// Chooses which branch ToggleAttending runs. It is set from EventIDRolodex membership in
        /// PopulateEventInfo and changed only after a save or delete succeeds.
        /// </summary>
        bool IsAttending;
        /// <summary>
        /// Placeholder spinner shown in AttendingContainer while attendees load. DrawAttendees
        /// removes it by reference at its end, and so does the catch block in FetchAttendees.
        /// </summary>
        Android.Widget.ProgressBar AttendeeProgressBar;

        //CONTEXT MENU
        IMenuItem PeopleFavoritesAction;
        /// <summary>
        /// These menu item fields are assigned in OnCreateOptionsMenu and read in
        /// OnPrepareOptionsMenu, so they depend on the framework calling create before prepare.
        /// </summary>
        IMenuItem PeopleFilterAction;
        IMenuItem EventFilterAction;
        IMenuItem EventAgendaAction;
        IMenuItem EventCreateAction;
        IMenuItem AgendaEventAction;
        IMenuItem MessageSendAction;
        IMenuItem PeopleToggleAction;
        IMenuItem EventToggleAction;
        IMenuItem FavoritesPeopleAction;

        //CONSTRUCTOR
        public EventProfileActivity() { }

        //METHODS
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The layout must be set before the FindViewById calls below, or they find no views.
            SetContentView(Resource.Layout.EventProfile);
            GC.Collect();

            // The whole activity assumes the launching screen has already set EventChosen in the
            // shared state.
            this.Title = ((ApplicationState)this.Application).EventChosen.Title;

            // The overlay is configured once here and shown again on each attendance tap.
            LoadingOverlay = new Android.App.ProgressDialog(this);
            LoadingOverlay.Indeterminate = true;
            LoadingOverlay.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);
            LoadingOverlay.SetMessage(Resources.GetString(Resource.String.Updating));
            LoadingOverlay.SetCancelable(false);

            ActionBar.SetBackgroundDrawable(((ApplicationState)Application).ActionBarBackground);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetHomeButtonEnabled(true);

            this.Weekday =  FindViewById<TextView>(Resource.Id.weekday);
            this.Hours = FindViewById<TextView>(Resource.Id.hours);
            this.Month = FindViewById<TextView>(Resource.Id.month);
            this.Day = FindViewById<TextView>(Resource.Id.day);
            this.EventTitle = FindViewById<TextView>(Resource.Id.eventTitle);
            this.Location = FindViewById<TextView>(Resource.Id.locationTB);
            this.TypeGlyph = FindViewById<ImageView>(Resource.Id.typeGlyph);
            this.ActionsPanel = FindViewById<LinearLayout>(Resource.Id.actionsPanel);
            this.AttendingIndicator = FindViewById<ImageView>(Resource.Id.attendingIndicator);
            this.MailGlyph = FindViewById<ImageView>(Resource.Id.mailGlyph);          
            this.Description = FindViewById<TextView>(Resource.Id.DescriptionTB);
            this.ShowMore = FindViewById<TextView>(Resource.Id.showMore);
            this.Cost = FindViewById<TextView>(Resource.Id.costET);
            this.AgeRestriction = FindViewById<TextView>(Resource.Id.restrictionET);
            this.Website = FindViewById<TextView>(Resource.Id.websiteTB);
            this.AttendingCount= FindViewById<TextView>(Resource.Id.attendingCount);
            this.AttendingContainer = FindViewById<LinearLayout>(Resource.Id.attendingContainer);
            this.PhotoContainer = FindViewById<LinearLayout>(Resource.Id.photoContainer);
            this.PhotoLayout = FindViewById<RelativeLayout>(Resource.Id.photoLayout);
            this.DirectionsGlyph = FindViewById<ImageView>(Resource.Id.directions);

            // The overlay is shown before ToggleAttending starts. ToggleAttending is async void
            // and not awaited, so the overlay stays up until its awaited calls finish and it
            // dismisses the overlay itself.
            this.AttendingIndicator.Click += (sender, e) => { 
                LoadingOverlay.Show(); 
                ToggleAttending (); 
            };

            this.MailGlyph.Click += this.OpenMessage;
            this.DirectionsGlyph.Click += delegate
            {
                // Builds a geo URI from the event coordinates for ActionView, so any map app that
                // handles geo URIs can open it. For example, latitude 39.7 and longitude -104.9
                // give "geo:39.7,-104.9".
                Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse(string.Format(
                    "geo:{0},{1}", 
                    ((ApplicationState)this.Application).EventChosen.Location.Latitude, 
                    ((ApplicationState)this.Application).EventChosen.Location.Longitude));
                Intent mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
                this.StartActivity(mapIntent);
            };

            // Fills every field that needs only data already in memory. The attendee list arrives
            // later.
            PopulateEventInfo();

            // The spinner is created in code so that DrawAttendees and FetchAttendees can remove
            // this exact instance after loading.
            AttendeeProgressBar = new Android.Widget.ProgressBar(this);
            AttendeeProgressBar.Indeterminate = true;

            AttendingContainer.AddView(this.AttendeeProgressBar);

            FetchAttendees();
        }

        /// <summary>
        /// Pushes this activity onto ParentActivityStack so the compose screen has a parent to
        /// return to. The "MESSAGE_TO" extra carries the marker value "EVENT_HOST".
        /// </summary>
        private void OpenMessage (Object sender, EventArgs e)
        {
            ((ApplicationState)this.Application).ParentActivityStack.Push(this);

            Intent intent = new Intent(this, typeof(ComposeMessageActivity));
            intent.PutExtra("MESSAGE_TO", "EVENT_HOST");

            StartActivity(intent);
        }

        /// <summary>
        /// Copies EventChosen into the views: date parts, time range, attendance state, title,
        /// location, type glyph, description, website, photo section visibility, cost, age
        /// restriction and the stored attendee count.
        /// </summary>
        private void PopulateEventInfo()
        {
            // DayOfWeek.ToString() gives the enum name, such as "Friday", whatever the device
            // language.
            this.Weekday.Text = ((ApplicationState)Application).EventChosen.When.DayOfWeek.ToString();

            // The format depends on the minutes. A start on the hour uses "htt", giving "7pm"
            // after ToLower. Any other start uses "h:mmtt", giving "7:30pm". The AM/PM text comes
            // from the current culture.
            if (((ApplicationState)Application).EventChosen.When.Minute == 0)
            {
                Hours.Text = ((ApplicationState)Application).EventChosen.When.ToString("htt").ToLower();
            }
            else
            {
                Hours.Text = ((ApplicationState)Application).EventChosen.When.ToString("h:mmtt").ToLower();
            }
            Hours.Text += " - ";
            // The end time is When plus Duration minutes, formatted the same way. For example,
            // 19:00 with Duration 90 ends at 20:30, showing "7pm - 8:30pm". A Duration of 0 shows
            // "7pm - ?".
            if (((ApplicationState)Application).EventChosen.Duration != 0)
            {
                if (((ApplicationState)Application).EventChosen.When.AddMinutes(((ApplicationState)Application).EventChosen.Duration).Minute == 0)
                {
                    Hours.Text += ((ApplicationState)Application).EventChosen.When.AddMinutes(((ApplicationState)Application).EventChosen.Duration).ToString("htt").ToLower();
                }
                else
                {
                    Hours.Text += ((ApplicationState)Application).EventChosen.When.AddMinutes(((ApplicationState)Application).EventChosen.Duration).ToString("h:mmtt").ToLower();
                }
            }
            else
            {
                Hours.Text += "?";
            }
            // The month abbreviation uses the en-GB culture explicitly, so it reads "Mar" rather
            // than a local-language name.
            Month.Text = ((ApplicationState)Application).EventChosen.When.ToString("MMM", CultureInfo.CreateSpecificCulture("en-GB"));
            Day.Text = ((ApplicationState)Application).EventChosen.When.Day.ToString();

            //check if I'm attending
            if (((ApplicationState)Application).EventIDRolodex.Contains(((ApplicationState)Application).EventChosen.Id))
            {
                ActionsPanel.SetBackgroundColor(Resources.GetColor(Resource.Color.Blue));
                AttendingIndicator.SetImageResource(Resource.Drawable.Heart);
                // Attendance state at load time comes from the shared id collection, not from a
                // server query.
                IsAttending = true;
            }
            else
            {
                AttendingIndicator.SetImageResource(Resource.Drawable.HeartEmpty);
                IsAttending = false;
            }

            EventTitle.Text = ((ApplicationState)Application).EventChosen.Title;
            Location.Text = ((ApplicationState)Application).EventChosen.LocationName;
            TypeGlyph.SetImageResource(ImageService.GetWhiteEventGlyph(((ApplicationState)Application).EventChosen.EventType));

            // Show More
            if (((ApplicationState)Application).EventChosen.Description != null && ((ApplicationState)Application).EventChosen.Description.Length > 140)
            {
                // Descriptions of more than 140 characters are cut to their first 140 characters
                // plus "...". For example, a 300-character text shows 140 characters and an
                // ellipsis; a text of exactly 140 characters shows as it is.
                Description.Text = ((ApplicationState)Application).EventChosen.Description.Remove(140) + "...";
                // Reacts only to the finger-up event, so each tap toggles once rather than twice
                // (down and up). Both states reuse the same 140-character cut plus "...".
                ShowMore.Touch += delegate(object sender, View.TouchEventArgs e) {
                    if (e.Event.Action == Android.Views.MotionEventActions.Up) {
                        if (DescriptionExpanded)
                        {
                            Description.Text = ((ApplicationState)Application).EventChosen.Description.Remove(140) + "...";
                            ShowMore.Text = Resources.GetString(Resource.String.Show_More);
                        }
                        else
                        {
                            Description.Text = ((ApplicationState)Application).EventChosen.Description;
                            ShowMore.Text = Resources.GetString(Resource.String.Show_Less);
                        }
                        DescriptionExpanded = !DescriptionExpanded;
                    }
                };
            }
            else
            {
                // For short descriptions or a null description, the text is shown as is and the
                // ShowMore label is cleared. No toggle handler is attached in this case.
                Description.Text = ((ApplicationState)Application).EventChosen.Description;
                ShowMore.Text = string.Empty;
            }

            //Website
            if (!string.IsNullOrEmpty(((ApplicationState)Application).EventChosen.Website))
            {
                Website.Text = ((ApplicationState)Application).EventChosen.Website;
                // The click handler is attached only when a website exists, so an empty website
                // field does nothing when tapped.
                this.Website.Click += this.OpenWebsite;
            }

            //Thumb
            if (((ApplicationState)Application).EventChosen.Pictures != null && ((ApplicationState)Application).EventChosen.Pictures.Count == 0)
            {
                // The photo section is hidden only when Pictures is an empty list. When Pictures
                // is null, the layout keeps its default visibility and DrawPhotos adds no images.
                PhotoLayout.Visibility = ViewStates.Gone;
            }

            Cost.Text = ((ApplicationState)Application).EventChosen.Cost;
            AgeRestriction.Text = ((ApplicationState)Application).EventChosen.Restriction.Description();
            // Shows the Attendee_Count stored on the event, for example "Attending (12)".
            // DrawAttendees later recounts into the same field.
            AttendingCount.Text = Resources.GetString(Resource.String.Attending) + " (" + ((ApplicationState)this.Application).EventChosen.Attendee_Count + ")";
            DescriptionExpanded = false;
        }

        private void OpenWebsite(object sender, EventArgs e)
        {
            Android.Net.Uri uri;
            if (!Website.Text.StartsWith("http://") && !Website.Text.StartsWith("https://"))
            {
                uri = Android.Net.Uri.Parse("http://"+Website.Text);
            }
            else
            {
                uri = Android.Net.Uri.Parse(Website.Text);
            }

            Intent intent = new Intent(Intent.ActionView, uri);             
            this.StartActivity(intent);
        }

        /// <summary>
        /// Joining creates an Attendee record that links EventChosen to the current Person, saves
        /// it, adds the event id to EventIDRolodex, then reloads and redraws the attendee list.
        /// Leaving removes the id first, then destroys the first attendee record whose Person id
        /// matches the current user. Any exception in either branch shows a toast, and both paths
        /// fall through to dismissing the overlay.
        /// </summary>
        async void ToggleAttending()
        {
            if (!IsAttending)
            { //add user to event as attendee
                try
                {
                    //add myself to the event as an attendee
                    List<Attendee> AttendeeRecords = new List<Attendee>();
                    AttendeeRecords.Add(new Attendee
                    {
                        Event = new KinveyReference<Event>(((ApplicationState)Application).EventChosen),
                        Person = new KinveyReference<Person>(((ApplicationState)Application).Person)
                    });
                    // The shared ids, the heart icon and IsAttending change only after the save
                    // completes. A failed save jumps to the catch block and leaves them as "not
                    // attending".
                    await AttendeeRecords[0].Save();
                    ((ApplicationState)Application).EventIDRolodex.Add(((ApplicationState)Application).EventChosen.Id);
                    Toast.MakeText(this, Resources.GetString(Resource.String.Added_to_Event_Agenda), ToastLength.Short).Show();
                    AttendingIndicator.SetImageResource(Resource.Drawable.Heart);
                    IsAttending = true;
                    AttendingContainer.RemoveAllViews();
                    // The container is cleared first so the redraw does not add duplicate rows.
                    // The fetched list is turned into the index-keyed dictionary that
                    // DrawAttendees takes; for example, [a, b] becomes {0: a, 1: b}.
                    DrawAttendees((await ((ApplicationState)Application).EventChosen.Attendees())
                        .Select((attendee, index) => new { attendee, index })
                        .ToDictionary(item => item.index, item => item.attendee));
                }
                catch
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.Error_joining_event) , ToastLength.Short).Show();
                }
            }
            else
            {   //remove user from event as attendee
                try
                {
                    ((ApplicationState)Application).EventIDRolodex.Remove(((ApplicationState)Application).EventChosen.Id);
                    // First throws InvalidOperationException when no record belongs to the current
                    // person, and that exception lands in the catch block below.
                    await (await ((ApplicationState)Application).EventChosen.Attendees()).First(a => a.Person.Id == ((ApplicationState)Application).Person.Id).Destroy();
                    Toast.MakeText(this, Resources.GetString(Resource.String.Removed_from_Event_Agenda), ToastLength.Short).Show();
                    AttendingIndicator.SetImageResource(Resource.Drawable.HeartEmpty);
                    IsAttending = false;
                    AttendingContainer.RemoveAllViews();
                    DrawAttendees((await ((ApplicationState)Application).EventChosen.Attendees())
                        .Select((attendee, index) => new { attendee, index })
                        .ToDictionary(item => item.index, item => item.attendee));
                }
                catch
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.Error_removing_person_from_event), ToastLength.Short).Show();
                }
            }
            // Reached after success and after either catch block, so the overlay never stays up
            // after a failure.
            LoadingOverlay.Dismiss();
        }

        /// <summary>
        /// Loads the attendee records and builds a dictionary keyed by position. The ContinueWith
        /// continuation is not guaranteed to run on the UI thread, so view work is posted with
        /// RunOnUiThread. If the fetch faults, reading Result throws inside the continuation, the
        /// awaited task faults, and the catch block (resumed on the UI thread) removes the spinner
        /// and still draws the photos.
        /// </summary>
        async void FetchAttendees()
        {
                //fetch attendees of event
            try
            {
                await ((ApplicationState)Application).EventChosen.Attendees().ContinueWith((attendees) =>
                    {
                        Dictionary<int, Attendee> Attendees = new Dictionary<int, Attendee>();
                        int index = 0;
                        foreach (Attendee attendee in attendees.Result)
                        {
                            try
                            {
                                Attendees.Add(index++, attendee);
                            }
                            catch
                            {
                                Debug.WriteLine("some attendee doesn't exist anymore");
                            }
                        }
                        //fetch pictures
                        RunOnUiThread(delegate
                            {
                                // Attendees are drawn first, then photos, both on the UI thread.
                                DrawAttendees(Attendees);
                                DrawPhotos();
                            }
                        );
                    }
                );
            }
            catch (Exception e)
            {
                Debug.WriteLine("SHIT'S BROKEN: " + e);
                AttendingContainer.RemoveView(AttendeeProgressBar);
                DrawPhotos();
            }
        }

        /// <summary>
        /// Resets Attendee_Count to 0 and counts only records whose referenced Person resolves to a
        /// non-null value. Each such record gets a row with a thumbnail (loaded by Picasso from its
        /// download URL, or a fallback drawable), a name, and a click handler. A record whose
        /// Person access throws is logged and skipped. For example, three records with one null
        /// person give a count of 2 and two rows. The recount is then saved once with Update.
        /// </summary>
        async void DrawAttendees(Dictionary<int, Attendee> attendees)
        {
            ((ApplicationState)Application).EventChosen.Attendee_Count = 0;

            foreach (Attendee attendee in attendees.Values)
            {
                // Inflated with attachToRoot false, so the row gets the container's layout
                // parameters but is added only when the person exists.
                View attendeeLayout = this.LayoutInflater.Inflate(Resource.Layout.Search_Persons_Item, this.AttendingContainer, false);
                ImageView ivAttendee = attendeeLayout.FindViewById<ImageView>(Resource.Id.profilePicThumb);
                TextView tvName = attendeeLayout.FindViewById<TextView>(Resource.Id.tvNameAge);
                try
                {
                    if (attendee.Person.Value != null)
                    {
                        ((ApplicationState)Application).EventChosen.Attendee_Count++;

                        if (attendee.Person.Value.PictureThumb != null && attendee.Person.Value.PictureThumb.DownloadUrl != null)
                        {
                            Squareup.Picasso.Picasso.With(this).Load(attendee.Person.Value.PictureThumb.DownloadUrl).Into(ivAttendee);
                        }
                        else
                        {
                            ivAttendee.SetImageDrawable(this.Resources.GetDrawable(Resource.Drawable.Colorado2));
                        }
                        tvName.Text = attendee.Person.Value.GetNameAgeString();
                        // The lambda captures this loop's attendee. It stores that person as
                        // PersonChosen in the shared state and pushes this activity before opening
                        // ProfileActivity.
                        attendeeLayout.Click += (sender, e) =>
                        {
                            ((ApplicationState)Application).PersonChosen = attendee.Person.Value;
                            ((ApplicationState)Application).ParentActivityStack.Push(this);
                            Intent intent = new Intent(this, typeof(ProfileActivity));
                            this.StartActivity(intent);
                        };
                        this.AttendingContainer.AddView(attendeeLayout);
                        AttendingContainer.Invalidate();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("attendee deleted: " + e);
                }
            }
             
            //update the attendee_count attribute of this event
            try
            {
                // A single update after the loop saves the recomputed Attendee_Count. A failure
                // only shows a connection toast.
                await ((ApplicationState)Application).EventChosen.Update();
            }
            catch 
            {                
                Toast.MakeText(this, 
                    Resources.GetString(Resource.String.Error_connecting_to_internet), 
                    ToastLength.Short).Show();
            }
            // Runs whether or not the update succeeded. After ToggleAttending's RemoveAllViews the
            // spinner is no longer a child, so this call finds nothing to remove.
            this.AttendingContainer.RemoveView(AttendeeProgressBar);
        }

        //MENU METHODS
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Inflates the shared drawer menu and caches the items whose visibility this screen
            // changes.
            MenuInflater.Inflate(Resource.Menu.Drawermenu, menu);

            EventFilterAction = menu.FindItem(Resource.Id.event_filter_menu);
            EventAgendaAction = menu.FindItem(Resource.Id.event_agenda_menu);
            EventCreateAction = menu.FindItem(Resource.Id.event_create_menu);
            AgendaEventAction = menu.FindItem(Resource.Id.agenda_event_menu);

            PeopleFilterAction = menu.FindItem(Resource.Id.people_filter_menu);
            PeopleFavoritesAction = menu.FindItem(Resource.Id.people_favorites_menu);
            FavoritesPeopleAction = menu.FindItem(Resource.Id.favorites_people_menu);

            MessageSendAction = menu.FindItem(Resource.Id.message_send_menu);
            PeopleToggleAction = menu.FindItem(Resource.Id.people_toggle_menu);
            EventToggleAction = menu.FindItem(Resource.Id.event_toggle_menu);

            // Send-message is hidden here. OnPrepareOptionsMenu hides the other event and people
            // actions and leaves only the two toggles visible.
            MessageSendAction.SetVisible(false);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            EventFilterAction.SetVisible(false);
            EventAgendaAction.SetVisible(false);
            EventCreateAction.SetVisible(false);
            AgendaEventAction.SetVisible(false);

            PeopleFilterAction.SetVisible(false);
            PeopleFavoritesAction.SetVisible(false);
            FavoritesPeopleAction.SetVisible(false);
            PeopleToggleAction.SetVisible(true);
            EventToggleAction.SetVisible(true);

            return base.OnPrepareOptionsMenu(menu);
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back is handed to AndroidService.NavigateUp with true and reported as handled, so
            // the default back behaviour does not also run.
            if (keyCode == Keycode.Back)
            {
                AndroidService.NavigateUp(this, true);
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The two toggles set PageSaver (1 for the event toggle, 0 for the people toggle)
            // before navigating up with false. Every other item, including the home arrow,
            // navigates up with true.
            if (item.ItemId == Resource.Id.event_toggle_menu)
            {
                ((ApplicationState)Application).PageSaver = 1;
                AndroidService.NavigateUp(this, false);
            }
            else if (item.ItemId == Resource.Id.people_toggle_menu)
            {
                ((ApplicationState)Application).PageSaver = 0;
                AndroidService.NavigateUp(this, false);
            }
            else
            {
                AndroidService.NavigateUp(this, true);
            }
            
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Runs on a thread-pool thread and posts each view change to the UI thread. The spinner is
        /// posted first and its removal last. RunOnUiThread queues the posts in order, so the
        /// spinner goes away only after every image has been added.
        /// </summary>
        private void DrawPhotos()
        {
            ThreadPool.QueueUserWorkItem(o => // on thread
                {
                    // spinner at top
                    Android.Widget.ProgressBar prgrss = new Android.Widget.ProgressBar(this);
                    prgrss.Indeterminate = true;
                    RunOnUiThread(delegate { PhotoContainer.AddView(prgrss); });


                    // Copies the container's layout parameters and fixes the size at 200 by 200
                    // pixels. One LayoutParams instance is shared by all thumbnails.
                    LinearLayout.LayoutParams smlParams = new LinearLayout.LayoutParams(PhotoContainer.LayoutParameters);
                    smlParams.Width = 200;
                    smlParams.Height = 200;
                    if (((ApplicationState)Application).EventChosen.Pictures != null)
                    {
                        foreach (var photo in ((ApplicationState)Application).EventChosen.Pictures)
                        {
                            ImageView image = new ImageView(this);
                            image.LayoutParameters = smlParams;

                            // UrlImageViewHelper loads the image from its URL into the view. The
                            // same URL is kept in Tag so OpenLightBox can read it from the tapped
                            // view.
                            image.SetUrlDrawable(photo.DownloadUrl);
                            image.Tag = photo.DownloadUrl;
                            image.Click += this.OpenLightBox;

                            RunOnUiThread(delegate { PhotoContainer.AddView(image); });
                        }
                    }
                    RunOnUiThread(delegate { PhotoContainer.RemoveView(prgrss); });
                }
            );
        }

        /// <summary>
        /// Reads the download URL from the Tag that DrawPhotos set on the tapped image and passes
        /// it to LightBoxActivity with SHOW_DELETE_BUTTON set to "NO". It pushes this activity onto
        /// ParentActivityStack before starting the light box.
        /// </summary>
        private void OpenLightBox(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(LightBoxActivity));
            intent.PutExtra("DOWNLOAD_URL", ((ImageView)sender).Tag.ToString());
            intent.PutExtra("SHOW_DELETE_BUTTON", "NO");
            ((ApplicationState)Application).ParentActivityStack.Push(this);
            StartActivity(intent);
        }
        private void CloseLightBox(object sender, EventArgs e)
        {
        }
    }
}
