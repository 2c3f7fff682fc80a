/*
 * Binds a dictionary of events, keyed by list position, to list rows, and turns gestures on a row
 * into attendance changes or navigation. GetView fills each row from its event and from the shared
 * ApplicationState. It also wires a gesture detector whose callbacks are this adapter's own
 * methods. A touch first stores the row's position, view and event in fields and in EventChosen,
 * so OnFling and OnSingleTapUp act on the row touched last. A slow fling updates EventIDRolodex at
 * once, then creates or deletes Attendee records through Kinvey.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Caldalor.Core;
using Android.Media;
using Kinvey;
using Squareup.Picasso;
using System.Collections.Generic;
using System.Linq;
using Kinvey.Core;
using Java.Lang;
using Android.Graphics.Drawables;
using Android.Animation;
using Android.Graphics;
using Android.Views.Animations;

namespace Caldalor.Droid {
	public class EventsAdapter:BaseAdapter, GestureDetector.IOnGestureListener {
		private Context context;
		private Dictionary<int, Event> EventsDict;
		/// <summary>
		/// Position and View hold the row touched most recently; the Touch handler in GetView
		/// writes them just before the gesture detector runs.
		/// </summary>
		private int Position;
		private View View;
		public EventsAdapter(Context c, Dictionary<int, Event> evts) {
			context = c;
			EventsDict = evts;
		}
		/// <summary>
		/// GetView reads EventsDict[position], so the keys must run from 0 to Count - 1; a gap
		/// throws KeyNotFoundException when that row is drawn.
		/// </summary>
		public override int Count {
			get { return EventsDict.Count; }
		}
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}
		public override long GetItemId (int position)
		{
			return 0;
		}
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = LayoutInflater.FromContext (context).Inflate (Resource.Layout.EventListItem, parent, false);

			TextView dayOfWeekTextView = view.FindViewById<TextView> (Resource.Id.event_list_item_day_of_week);
			TextView timeTextView = view.FindViewById<TextView> (Resource.Id.event_list_item_time);
			TextView monthTextView = view.FindViewById<TextView> (Resource.Id.event_list_item_month);
			TextView dayTextView = view.FindViewById<TextView> (Resource.Id.event_list_item_day);
			TextView titleTextView = view.FindViewById<TextView> (Resource.Id.event_list_item_title);
			ImageView glypthImageView = view.FindViewById<ImageView> (Resource.Id.event_list_item_glyph);
            TextView addressTextView = view.FindViewById<TextView>(Resource.Id.event_list_item_address);
            TextView attendeeTextView = view.FindViewById<TextView>(Resource.Id.event_list_item_attendees);
			TextView ifAttendingTextView = view.FindViewById<TextView>(Resource.Id.event_list_attending_text);
			RelativeLayout attendingBackgroundRelativeLayout = view.FindViewById<RelativeLayout> (Resource.Id.event_list_attending_relative_layout);
			RelativeLayout regularBackgroundRelativeLayout = view.FindViewById<RelativeLayout> (Resource.Id.event_list_item_layout_id);
			ImageView attendingIconImageView = view.FindViewById<ImageView> (Resource.Id.event_list_attending_icon);

			// DayOfWeek.ToString gives the enum name, for example "Friday", not a localized name.
			dayOfWeekTextView.Text = EventsDict[position].When.DayOfWeek.ToString();
			DateTime when = EventsDict [position].When;
			// Times on the hour drop the minutes: 19:00 shows "7pm" and 19:30 shows "7:30pm", once
			// the AM/PM designator is lowercased.
			if (when.Minute == 0) {
				timeTextView.Text = EventsDict [position].When.ToString ("htt").ToLower ();
			} else {
				timeTextView.Text = EventsDict [position].When.ToString ("h:mmtt").ToLower ();
			}
			timeTextView.Text += " - ";
			if (EventsDict [position].Duration != 0) {
				// Duration is in minutes; an end on the hour drops its minutes, for
				// example 7pm plus 120 shows "9pm".
				if (EventsDict [position].When.AddMinutes (EventsDict [position].Duration).Minute == 0) {
					timeTextView.Text += EventsDict [position].When.AddMinutes (EventsDict [position].Duration).ToString ("htt").ToLower ();
				} else {
					timeTextView.Text += EventsDict [position].When.AddMinutes (EventsDict [position].Duration).ToString ("h:mmtt").ToLower ();
				}
			} else {
				// A Duration of 0 means no known end, so a 19:30 event shows "7:30pm - ?".
				timeTextView.Text += "?";
			}
			// The en-GB culture keeps the month abbreviation in English, such as "Mar", whatever
			// the device locale.
			monthTextView.Text = EventsDict[position].When.ToString("MMM", new System.Globalization.CultureInfo("en-GB"));
			dayTextView.Text = EventsDict[position].When.Day.ToString();
		    titleTextView.Text = EventsDict[position].Title;
			attendeeTextView.Text = (EventsDict [position].Attendee_Count).ToString () + " " + context.Resources.GetString (Resource.String.attending).ToLower ();
			addressTextView.Text = EventsDict [position].LocationName;
			glypthImageView.SetImageResource (ImageService.GetWhiteEventGlyph(EventsDict[position].EventType));
		    // A title that wraps gets a smaller top margin, 40 instead of 49, so the two lines
		    // stay inside the row. The line count is known once the title is laid out.
		    titleTextView.Post (() => {
		    if(titleTextView.LineCount > 1){
				RelativeLayout.LayoutParams titleTextLayoutParams = new RelativeLayout.LayoutParams (view.LayoutParameters);
				titleTextLayoutParams.SetMargins (10, 40, 0, 0);
				titleTextView.LayoutParameters = titleTextLayoutParams;
		    } else {
				RelativeLayout.LayoutParams titleTextLayoutParams = new RelativeLayout.LayoutParams (view.LayoutParameters);
				titleTextLayoutParams.SetMargins (10, 49, 0, 0);
				titleTextView.LayoutParameters = titleTextLayoutParams;
		    }
		    });

			// Events whose id is in EventIDRolodex are drawn as attended, with an orange strip,
			// white text and a check icon. Other rows paint the strip, text and icon whiteThree,
			// the same as their background, which hides them.
			if(((ApplicationState) context.ApplicationContext).EventIDRolodex.Contains(EventsDict[position].Id)) {
				attendingBackgroundRelativeLayout.SetBackgroundColor(context.Resources.GetColor(Resource.Color.orange_main));
				ifAttendingTextView.SetTextColor (Color.White);
				attendingIconImageView.SetImageDrawable (context.Resources.GetDrawable (Resource.Drawable.ic_action_accept));
				// When the signed-in person created the event, the label shows the own-event text
				// in place of the attending text.
				if (((ApplicationState)context.ApplicationContext).Person.Id == EventsDict [position].KinveyAccessControl.Creator) {
					ifAttendingTextView.Text = string.Format ("|  {0}", context.Resources.GetString (Resource.String.ownEvent));
				} else {
					ifAttendingTextView.Text = context.Resources.GetString (Resource.String.attending);
				}
			} else {
				attendingBackgroundRelativeLayout.SetBackgroundColor (context.Resources.GetColor (Resource.Color.whiteThree));
				regularBackgroundRelativeLayout.SetBackgroundColor (context.Resources.GetColor (Resource.Color.whiteThree));
				ifAttendingTextView.SetTextColor (context.Resources.GetColor (Resource.Color.whiteThree));
				attendingIconImageView.SetImageDrawable (new ColorDrawable (context.Resources.GetColor (Resource.Color.whiteThree)));
			}
			// Every row's detector reports to this same adapter, which is why the Touch handler
			// must store the position and view first.
			var _gestureDetector = new GestureDetector(this);
			view.Touch += (sender, e) => {
				Position = position;
				View = view;
				((ApplicationState) context.ApplicationContext).EventChosen = EventsDict[position];
				_gestureDetector.OnTouchEvent(e.Event);
			};
			return view;
		}

		/// <summary>
		/// Only flings slower than 1000 pixels per second horizontally toggle attendance; faster
		/// ones are handled as a tap and open the event screen. For the event's creator a slow
		/// fling changes nothing.
		/// </summary>
		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			System.Console.WriteLine(velocityX);
			if(System.Math.Abs(velocityX) < 1000) {
				if(((ApplicationState) context.ApplicationContext).Person.Id != ((ApplicationState) context.ApplicationContext).EventChosen.KinveyAccessControl.Creator) {
					// backgroundLayout is the strip found by event_list_attending_relative_layout
					// and attendingLayout is the row layout event_list_item_layout_id; the toggle
					// recolours both and animates attendingLayout.
					RelativeLayout backgroundLayout = View.FindViewById<RelativeLayout>(Resource.Id.event_list_attending_relative_layout);
					RelativeLayout attendingLayout = View.FindViewById<RelativeLayout>(Resource.Id.event_list_item_layout_id);
					TextView textView = View.FindViewById<TextView>(Resource.Id.event_list_attending_text);
					ImageView imgView = View.FindViewById<ImageView>(Resource.Id.event_list_attending_icon);
					// Already attending means this fling leaves the event. The orange layer
					// shrinks horizontally toward its left edge, from full width to nothing, over
					// 700 ms, and FillAfter keeps it collapsed.
					if(((ApplicationState) context.ApplicationContext).EventIDRolodex.Contains(EventsDict[Position].Id)) {
						attendingLayout.SetBackgroundColor(context.Resources.GetColor(Resource.Color.orange_main));
						backgroundLayout.SetBackgroundColor(context.Resources.GetColor(Resource.Color.whiteThree));

						ScaleAnimation anim = new ScaleAnimation(1, 0, 1, 1);
						anim.Duration = 700;
						anim.RepeatCount = 0;
						anim.FillAfter = true;

						attendingLayout.StartAnimation(anim);

						textView.SetTextColor(context.Resources.GetColor(Resource.Color.whiteThree));
						imgView.SetImageDrawable(new ColorDrawable(context.Resources.GetColor(Resource.Color.whiteThree)));
						// The display changes before RemoveEvent runs. RemoveEvent is async void,
						// so the fling returns before the server call finishes and the row shows
						// the new state even if that call fails.
						RemoveEvent(EventsDict[Position].Id);
					} else {
						attendingLayout.SetBackgroundColor(context.Resources.GetColor(Resource.Color.orange_main));

						// Grows the orange layer from nothing to the full row width to show the join.
						ScaleAnimation anim = new ScaleAnimation(0, 1, 1, 1);
						anim.Duration = 700;
						anim.RepeatCount = 0;
						anim.FillAfter = true;

						attendingLayout.StartAnimation(anim);

						textView.SetTextColor(Color.White);
						imgView.SetImageDrawable(context.Resources.GetDrawable(Resource.Drawable.ic_action_accept));
						// AddEvent also puts the id into EventIDRolodex, so a later GetView draws
						// this row as attended.
						AddEvent(EventsDict[Position].Id);
					}
				}
			} else {
				OnSingleTapUp(null);
			}
			return true;
		}

		/// <summary>
		/// The screen is chosen from EventChosen, not from the event argument, which is null when
		/// OnFling calls this. Creators go to EditEventActivity and everyone else to
		/// EventProfileActivity.
		/// </summary>
		public bool OnSingleTapUp (MotionEvent e)
		{
			Intent intent;
			if (((ApplicationState) context.ApplicationContext).Person.Id != ((ApplicationState) context.ApplicationContext).EventChosen.KinveyAccessControl.Creator) {
				intent = new Intent (context, typeof (EventProfileActivity));
			} else {
				intent = new Intent (context, typeof (EditEventActivity));
			}
			context.StartActivity (intent);
			return true;
		}

		public bool OnDown(MotionEvent e)
		{
			return false;
		}

		public void OnLongPress(MotionEvent e)
		{

		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			return false;
		}

		public void OnShowPress(MotionEvent e)
		{

		}

		private async void AddEvent(string id)
		{
			// The id is recorded locally before the save. A failed save only shows a toast, and
			// the id stays in EventIDRolodex.
			try {
				// ID TRACKER
				((ApplicationState) context.ApplicationContext).EventIDRolodex.Add(id);
				// SEND EVENT ATTENDEE
				KinveyReference<Event> eventReference = new KinveyReference<Event>();
				eventReference.Id = id;
				KinveyReference<Person> personReference = new KinveyReference<Person>();
				personReference.Id = ((ApplicationState) context.ApplicationContext).Person.Id;
				Attendee attendee = new Attendee();
				attendee.Event = eventReference;
				attendee.Person = personReference;

				await attendee.Save();
			} catch {
				Toast.MakeText(context, context.Resources.GetString(Resource.String.error_message), ToastLength.Long).Show();
			}
		}

		/// <summary>
		/// The id is removed locally first, then every Attendee record matching both this event and
		/// this person is deleted.
		/// </summary>
		private async void RemoveEvent(string id)
		{
			try {
				// ID TRACKER
				((ApplicationState) context.ApplicationContext).EventIDRolodex.Remove(id);
				// UPDATE ATTENDEES
				var query = new KinveyQuery<Attendee>();
				// The query matches records whose Event and Person references both equal the given
				// ids. Each match is destroyed in turn and no match means nothing is deleted; a
				// failure part way stops the loop and shows the toast.
				IEnumerable<Attendee> attendees = await Attendee.All(ConstraintJoins.And(new[] { query.Constrain(a => a.Event, new KinveyReference<Event> { Id = id }),
					query.Constrain(a => a.Person, new KinveyReference<Person> { Id = ((ApplicationState) context.ApplicationContext).Person.Id }) }));
				foreach(var attendee in attendees) {
					await attendee.Destroy();
				}
			} catch {
				Toast.MakeText(context, context.Resources.GetString(Resource.String.error_message), ToastLength.Long).Show();
			}
		}
	}
}
