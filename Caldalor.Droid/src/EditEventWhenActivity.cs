/*
 * Lets the user change when the chosen event starts and how long it lasts, working on the shared
 * event held by the application state. OnCreate fills both fields from the event's start and
 * duration, and the two picker dialogs overwrite StartDate and EndDate through SaveStartDate and
 * SaveEndDate. The no-end toggle only flips HasNoEndTime and its checkbox image. Validate checks
 * the range, writes the start and a duration in minutes into the event, and uploads it; if the
 * upload fails, the old values are put back. Back, home and every menu item return to the parent
 * screen.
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
using Caldalor.Core;
using Kinvey.Core;
using Path = System.IO.Path;
using Kinvey;
using System.Net.Http;
using Newtonsoft.Json;
using System.Timers;
using System.Globalization;

namespace Caldalor.Droid
{
  [Activity (Label = "EditEventWhenActivity", Icon = "@drawable/events", ScreenOrientation = ScreenOrientation.Portrait)]
  [MetaData ("android.support.PARENT_ACTIVITY", Value="caldalor.droid.EditEventActivity")]
  public class EditEventWhenActivity : Activity
  {
    Button Save;
    /// <summary>
    /// Nullable, but OnCreate sets both from the event, so they have values from the start.
    /// </summary>
    DateTime? StartDate;
    DateTime? EndDate;
    TextView StartInput;
    TextView EndInput;
    ImageView NoEndCheck;
    /// <summary>
    /// When set, Validate stores a duration of 0 and skips the end-before-start check.
    /// </summary>
    bool HasNoEndTime;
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

      SetContentView(Resource.Layout.edit_event_when);
      // The event to edit is shared through the application object, so any change made here is
      // seen by every screen holding that instance.
      Title = ((ApplicationState)Application).EventChosen.Title;

      ActionBar.SetBackgroundDrawable (((ApplicationState)Application).ActionBarBackground);

      ActionBar.SetDisplayHomeAsUpEnabled(true);
      ActionBar.SetHomeButtonEnabled(true);

      HasNoEndTime = false;

      StartInput = FindViewById<TextView> (Resource.Id.StartInput);
      EndInput = FindViewById<TextView> (Resource.Id.EndInput);
      var StartDateButton = FindViewById<RelativeLayout> (Resource.Id.StartLayout);
      var EndDateButton = FindViewById<RelativeLayout> (Resource.Id.EndLayout);
      var NoEndDateButton = FindViewById<RelativeLayout> (Resource.Id.NoEndLayout);
      Save = FindViewById<Button> (Resource.Id.SaveButton);
      NoEndCheck = FindViewById<ImageView> (Resource.Id.NoEndTimeCheck);

      StartDate = ((ApplicationState)Application).EventChosen.When;
      // The end is derived, not stored: a start of 14:00 with a Duration of 90 gives 15:30.
      EndDate = StartDate.Value.AddMinutes(((ApplicationState)Application).EventChosen.Duration);
      // Formatting is pinned to en-US so month names read the same on any device locale; "h tt" is a
      // 12-hour clock with AM/PM, so 14:30 shows as "2:30 PM".
      StartInput.Text = StartDate.Value.ToString ("MMM d, yyyy  --   h:mm tt", CultureInfo.CreateSpecificCulture ("en-us"));
      EndInput.Text = EndDate.Value.ToString ("MMM d, yyyy  --   h:mm tt", CultureInfo.CreateSpecificCulture ("en-us"));
      StartDateButton.Click += OpenStartTimeDialog;
      EndDateButton.Click += OpenEndTimeDialog;
      NoEndDateButton.Click += ToggleNoEndTime;
      Save.Click += Validate;
    }

    /// <summary>
    /// Each tap flips the flag and swaps the checkbox image; EndDate is kept, so unticking restores
    /// the earlier end.
    /// </summary>
    void ToggleNoEndTime(object sender, EventArgs e)
    {
      HasNoEndTime = !HasNoEndTime;
      if (HasNoEndTime) {
        NoEndCheck.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.cb_tick));
      }
      else {
        NoEndCheck.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.cb_no_tick));
      }
    }

    /// <summary>
    /// Builds a fresh dialog on each tap, so the pickers show their own defaults rather than the
    /// current StartDate.
    /// </summary>
    void OpenStartTimeDialog(object sender, EventArgs e)
    {
      var StartTime = new Dialog (this);
      StartTime.SetContentView (Resource.Layout.datetime_picker);
      StartTime.SetTitle (Resources.GetString (Resource.String.start_time_dialog_title));
      var submit = StartTime.FindViewById<Button> (Resource.Id.dateSubmit);
      var startDate = StartTime.FindViewById<DatePicker> (Resource.Id.datePicker);
      var startTime = StartTime.FindViewById<TimePicker> (Resource.Id.timePicker);
      submit.Click += (osender, ev) => {
        // The pickers return hour and minute separately, so they are added on top of the date the
        // date picker returns.
        SaveStartDate (startDate.DateTime, (int)startTime.CurrentHour, (int)startTime.CurrentMinute);
        StartTime.Dismiss ();
      };
      StartTime.Show ();
    }

    /// <summary>
    /// Same flow as the start dialog, but the result goes to EndDate through SaveEndDate.
    /// </summary>
    void OpenEndTimeDialog(object sender, EventArgs e)
    {
      var EndTime = new Dialog (this);
      EndTime.SetContentView (Resource.Layout.datetime_picker);
      EndTime.SetTitle (Resources.GetString (Resource.String.end_time_dialog_title));
      var submit = EndTime.FindViewById<Button> (Resource.Id.dateSubmit);
      var endDate = EndTime.FindViewById<DatePicker> (Resource.Id.datePicker);
      var endTime = EndTime.FindViewById<TimePicker> (Resource.Id.timePicker);
      submit.Click += (osender, ev) => {
        SaveEndDate (endDate.DateTime, (int)endTime.CurrentHour, (int)endTime.CurrentMinute);
        EndTime.Dismiss ();
      };
      EndTime.Show ();
    }

    /// <summary>
    /// The field is updated at once so the screen shows the picked time, but nothing reaches the
    /// event until Validate runs.
    /// </summary>
    public void SaveStartDate (DateTime date, int hour, int minute)
    {
      // For example, a picked date plus hour 14 and minute 30 gives 2:30 PM on that day.
      StartDate = date.AddHours (hour).AddMinutes (minute);
      StartInput.Text = StartDate.Value.ToString ("MMM d, yyyy  --   h:mm tt", CultureInfo.CreateSpecificCulture ("en-us"));
    }

    public void SaveEndDate (DateTime date, int hour, int minute)
    {
      EndDate = date.AddHours (hour).AddMinutes (minute);
      EndInput.Text = EndDate.Value.ToString ("MMM d, yyyy  --   h:mm tt", CultureInfo.CreateSpecificCulture ("en-us"));
    }

    /// <summary>
    /// async void because it is a click handler; the checks run in order and the first one that
    /// fails shows a toast and stops.
    /// </summary>
    async void Validate (object sender, EventArgs e)
    {
      if (StartDate == null) {
        Toast.MakeText (this, Resources.GetString (Resource.String.validate_missing_times), ToastLength.Long).Show ();
        return;
      }
      if (EndDate == null && !HasNoEndTime) {
        Toast.MakeText (this, Resources.GetString (Resource.String.validate_missing_times), ToastLength.Long).Show ();
        return;
      }
      // A start before midnight today is rejected, so an earlier time on the current day still
      // passes.
      if ((!HasNoEndTime && StartDate != null && EndDate != null && StartDate > EndDate) || (StartDate != null && StartDate < DateTime.Now.Date)) {
        Toast.MakeText (this, Resources.GetString (Resource.String.validate_times_range), ToastLength.Long).Show ();
        return;
      }
      // These are kept so the event can be reset if the upload fails.
      var oldWhen = ((ApplicationState)Application).EventChosen.When;
      var oldDuration = ((ApplicationState)Application).EventChosen.Duration;
      ((ApplicationState)Application).EventChosen.When = StartDate.Value;
      if (HasNoEndTime) {
        ((ApplicationState)Application).EventChosen.Duration = 0;
      }
      else {
        ((ApplicationState)Application).EventChosen.Duration = (uint)(EndDate - StartDate).Value.TotalMinutes;
      }
      // The event fields are set before the upload; if Update throws, the in-memory event gets
      // its old times back while the screen stays open for a retry.
      try {
        await ((ApplicationState)Application).EventChosen.Update();
        // Navigation happens only after a successful upload.
        AndroidService.NavigateUp (this, false);
      }
      catch {
        ((ApplicationState)Application).EventChosen.When = oldWhen;
        ((ApplicationState)Application).EventChosen.Duration = oldDuration;
        Toast.MakeText (this, Resources.GetString (Resource.String.network_error), ToastLength.Long).Show ();
      }
    }

    /// <summary>
    /// Returning true stops the default back handling, so NavigateUp is the only way this screen is
    /// left.
    /// </summary>
    public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
    {
      if (keyCode == Keycode.Back) {
        AndroidService.NavigateUp (this, false);
        return true;
      }
      return base.OnKeyDown (keyCode, e);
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
    /// The shared Main menu is inflated and each item is kept in a field so that
    /// OnPrepareOptionsMenu can hide it.
    /// </summary>
    public override bool OnCreateOptionsMenu (IMenu menu)
    {
      MenuInflater.Inflate(Resource.Menu.Main, menu);

      EventFilterAction = menu.FindItem (Resource.Id.Action_Filter);
      EventAgendaAction = menu.FindItem (Resource.Id.Action_Agenda);
      EventCreateAction = menu.FindItem (Resource.Id.Action_Create);
      AgendaEventAction = menu.FindItem (Resource.Id.Action_ReturnEvent);
      // Action_Filter is looked up for both the event and the people filter fields, so both refer
      // to the same item.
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
    /// Relies on the fields set in OnCreateOptionsMenu, which Android calls first; the hiding is
    /// applied again each time the menu is prepared.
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
