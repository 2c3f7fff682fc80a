/*
 * Collects an event's start and end date-time as one step of building a new event, then writes
 * them into the shared chosen event held by the application and opens the next step. Tapping the
 * start or end row opens a date and time dialog; its save button stores the combined value and
 * shows it formatted. The "no end" row toggles a flag and its checkmark. On creation, values
 * already in the shared chosen event are read back, so returning to this screen shows the earlier
 * picks.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Caldalor.Core;
using System.Globalization;

namespace Caldalor.Droid
{
	/// <summary>
	/// SingleTop makes Android reuse an instance already at the top of the task instead of creating
	/// another.
	/// </summary>
	[Activity (Label = "NewEventNameActivity", Icon = "@drawable/events", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, 
		LaunchMode = Android.Content.PM.LaunchMode.SingleTop), 
	MetaData ("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]                     
    
	public class NewEventWhenActivity : Activity
	{
		private ProgressDialog LoadingOverlay;

		/// <summary>
		/// Null until the start dialog is saved; Validate refuses to continue while it is null.
		/// </summary>
		private DateTime? StartDate;
		private DateTime? EndDate;
		private TextView StartInput;
		private TextView EndInput;
		private ImageView NoEndCheck;
		/// <summary>
		/// When true, EndDate may stay null and is ignored; it is saved as a Duration of zero.
		/// </summary>
		bool HasNoEndTime;

		public NewEventWhenActivity(){}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.NewEventWhen);
			ActionBar.Hide ();

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (Resources.GetString (Resource.String.Loading));
			LoadingOverlay.SetCancelable (false);

			HasNoEndTime = false;
			LinearLayout Progress = FindViewById<LinearLayout> (Resource.Id.Progress);
			StartInput = FindViewById<TextView> (Resource.Id.StartInput);
			EndInput = FindViewById<TextView> (Resource.Id.EndInput);
			RelativeLayout StartLayout = FindViewById<RelativeLayout> (Resource.Id.StartLayout);
			RelativeLayout EndLayout = FindViewById<RelativeLayout> (Resource.Id.EndLayout);
			RelativeLayout NoEndLayout = FindViewById<RelativeLayout> (Resource.Id.NoEndLayout);
			NoEndCheck = FindViewById<ImageView> (Resource.Id.NoEndCheck);
			Button ContinueButton = FindViewById<Button> (Resource.Id.ContinueButton);
			Button GoBackButton = FindViewById<Button> (Resource.Id.GoBackButton);

			StartLayout.Click += OpenStartTimeDialog;
			EndLayout.Click += OpenEndTimeDialog;
			NoEndLayout.Click += ToggleNoEndTime;

			foreach (ImageView Img in ImageService.DrawProgress (this, 1, 6)) {
				Progress.AddView (Img);
			}

			ContinueButton.Click += Validate;
			GoBackButton.Click += (object sender, EventArgs e) => { 
				AndroidService.NavigateUp (this, false);
			};

			// Must run after the views are looked up, because it writes to StartInput, EndInput
			// and NoEndCheck.
			RestoreStateIfNeeded ();
		}

		// toggles th end checkmark image and bool
		private void ToggleNoEndTime(object sender, EventArgs e){
			HasNoEndTime = !HasNoEndTime;
			if (HasNoEndTime) {
				NoEndCheck.SetImageDrawable (Resources.GetDrawable (Resource.Drawable.holo_blue_check));
			} else {
				NoEndCheck.SetImageDrawable(Resources.GetDrawable( Resource.Drawable.holo_blue_uncheck));
			}
		}

		// opens StartDate time dialog
		private void OpenStartTimeDialog(object sender, EventArgs e){
			Dialog StartTime = new Dialog (this);
			StartTime.SetContentView (Resource.Layout.CommonDateTimeLayout);
			StartTime.SetTitle (Resources.GetString (Resource.String.StartDateTime));

			Button SaveButton = StartTime.FindViewById<Button> (Resource.Id.SaveDateTimeButton);
			DatePicker startDate = StartTime.FindViewById<DatePicker> (Resource.Id.EventStartDate);
			TimePicker startTime = StartTime.FindViewById<TimePicker> (Resource.Id.EventStartTime);

			SaveButton.Click += (osender, ev) => {
				SaveStartDate(startDate.DateTime, (int)startTime.CurrentHour, (int)startTime.CurrentMinute);
				StartTime.Dismiss();
			};
			StartTime.Show ();
		}

		// opens the EndDate time dialog 
		private void OpenEndTimeDialog(object sender, EventArgs e){
			Dialog EndTime = new Dialog (this);
			EndTime.SetContentView (Resource.Layout.CommonDateTimeLayout);
			EndTime.SetTitle (Resources.GetString (Resource.String.EndDateTime));

			Button SaveButton = EndTime.FindViewById<Button> (Resource.Id.SaveDateTimeButton);
			// The end dialog reuses the start layout, so its pickers are found under the
			// EventStartDate and EventStartTime ids.
			DatePicker endDate = EndTime.FindViewById<DatePicker> (Resource.Id.EventStartDate);
			TimePicker endTime = EndTime.FindViewById<TimePicker> (Resource.Id.EventStartTime);

			SaveButton.Click += (osender, ev) => {
				SaveEndDate (endDate.DateTime, (int)endTime.CurrentHour, (int)endTime.CurrentMinute);
				EndTime.Dismiss();
			};
			EndTime.Show ();
		}

		// saves the StartDate to use when creating the Event
		// updates the TextView display
		public void SaveStartDate(DateTime date, int hour, int minute){
			// The hour and minute are added onto date, so a date at midnight with 14 and 30 gives
			// 14:30 that day; any time of day already in date would be added to as well.
			StartDate = date.AddHours (hour).AddMinutes (minute);
			// The fixed en-us culture keeps English month names and AM/PM whatever the device
			// locale is.
			StartInput.Text = StartDate.Value.ToString("MMM d, yyyy  --   h:mm tt", 
				CultureInfo.CreateSpecificCulture("en-us"));
		}

		// saves the EndDate to use when creating the Event
		// updates the TextView display
		public void SaveEndDate(DateTime date, int hour, int minute){
			EndDate = date.AddHours (hour).AddMinutes (minute);
			EndInput.Text = EndDate.Value.ToString("MMM d, yyyy  --   h:mm tt", 
				CultureInfo.CreateSpecificCulture("en-us"));
		}

		// Verify that the date is entered and is upcoming 
		// if ok it saves the DateTimes created by the user
		// continues to the next activity
		private void Validate(object sender, EventArgs e){
			// A start is required in every case, even when "no end" is ticked.
			if (StartDate == null) { 
				Toast.MakeText (this, Resources.GetString (Resource.String.DateTimeNotifEnterReq),ToastLength.Long).Show();
				return;
			}
			// An end is required only while "no end" is unticked.
			if (EndDate == null && !HasNoEndTime) {
				Toast.MakeText (this, Resources.GetString (Resource.String.DateTimeNotifEnterReq),ToastLength.Long).Show();
				return;
			}
			// With "no end" ticked the end is not compared. The start may be any time from
			// midnight today onward.
			if ((!HasNoEndTime && StartDate > EndDate) || StartDate < DateTime.Now.Date) {
				Toast.MakeText (this, Resources.GetString (Resource.String.DateTimeNotifErrorModal),ToastLength.Long).Show();
				return;
			}

			// The overlay is shown while the chosen event is written and the next activity is
			// started, then dismissed once StartActivity returns.
			LoadingOverlay.Show ();
			((ApplicationState)Application).EventChosen.When = StartDate.Value;
			// The duration is the whole minutes between end and start: 9:00 to 10:45 gives 105.
			// The uint cast drops any fractional minute, and the earlier check keeps the
			// difference from being negative.
			if (HasNoEndTime) {
				((ApplicationState)Application).EventChosen.Duration = 0;
			} else {
				((ApplicationState)Application).EventChosen.Duration = (uint)( EndDate - StartDate ).Value.TotalMinutes;
			}
			Intent NextIntent = new Intent (this, typeof(NewEventWhereActivity));
			StartActivity (NextIntent);
			LoadingOverlay.Dismiss ();
		}

		// handle the hardware back button 
		public override bool OnKeyDown(Android.Views.Keycode keyCode, KeyEvent e){
			// The hardware back key takes the same path as the Go back button and is consumed by
			// returning true.
			if (keyCode == Keycode.Back) {
				AndroidService.NavigateUp (this, false);
				return true;
			} else {
				return base.OnKeyDown (keyCode, e);
			}
		}

		private void RestoreStateIfNeeded(){
			// A default When means no start has been saved yet, so both dates stay null and the
			// inputs keep their layout text.
			if (((ApplicationState)Application).EventChosen.When != default(DateTime)) {
				StartDate = ((ApplicationState)Application).EventChosen.When;
				// The end is rebuilt from the stored duration; with zero, the end equals the start
				// and is displayed as such.
				EndDate = StartDate.Value.AddMinutes (((ApplicationState)Application).EventChosen.Duration);

				StartInput.Text = StartDate.Value.ToString("MMM d, yyyy  --   h:mm tt", 
					CultureInfo.CreateSpecificCulture("en-us"));
				EndInput.Text = EndDate.Value.ToString("MMM d, yyyy  --   h:mm tt", 
					CultureInfo.CreateSpecificCulture("en-us"));

				// A zero duration is read back as "no end", so the flag and checkmark are set to
				// match what Validate stored.
				if (((ApplicationState)Application).EventChosen.Duration == 0) {
					HasNoEndTime = true;
					NoEndCheck.SetImageDrawable (Resources.GetDrawable (Resource.Drawable.holo_blue_check));
				}
			}
		}
	}
}
