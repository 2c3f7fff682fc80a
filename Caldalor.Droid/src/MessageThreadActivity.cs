/*
 * Shows the conversation between the signed-in person and the chosen person, and also holds the
 * first step of creating an event. OnCreate sets up the views and a spinner, then FetchMessages
 * runs off the UI thread: it loads both profile pictures, fetches the thread, marks unseen
 * incoming messages as seen, and hands the result to DrawMessages on the UI thread. DrawMessages
 * builds chat bubbles, event buttons and time labels. Navigation relies on the application-wide
 * ParentActivityStack: the activity pushes itself before starting another screen, and NavigateUp
 * pops it. NewEventNameFragment collects a title and description into EventChosen before opening
 * NewEventWhenActivity.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Content;
using Android.Content.PM;

using Caldalor.Core;
using Android.Util;


namespace Caldalor.Droid
{
	[Activity (Label = "",Icon="@drawable/messages", ScreenOrientation=ScreenOrientation.Portrait)]		
	[MetaData ("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
	public class MessageThreadActivity : Activity
	{
		private LinearLayout ThreadContainer;
		private TextView Reply;
		private ProgressDialog LoadingOverlay;
		private ScrollView ScrollView;
		/// <summary>
		/// Half the screen width in pixels; a 1080 px wide screen gives 540, so each bubble is 570
		/// px wide.
		/// </summary>
		private int cellWidth;
		/// <summary>
		/// LeftPic is drawn beside the other person's messages and RightPic beside the signed-in
		/// person's; both start as the same built-in drawable.
		/// </summary>
		private Bitmap LeftPic;
		private Bitmap RightPic;


		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.MessageThreadActivity);

			ScrollView = FindViewById<ScrollView> (Resource.Id.scrollView);
			ThreadContainer = FindViewById<LinearLayout> (Resource.Id.thread_container);
			Reply = FindViewById<TextView> (Resource.Id.reply_button);

			Reply.Touch += (sender, e) => {
				// Touch fires for every motion event, so only the Up action opens the compose
				// screen; one tap pushes the stack once.
				if (e.Event.Action == MotionEventActions.Up) {
					// Create new activity
					((ApplicationState) Application).ParentActivityStack.Push (this);
					Intent act2 = new Intent (this, typeof(ComposeMessageActivity));
					act2.PutExtra ("MESSAGE_TO", "INDIVIDUAL");
					StartActivity (act2);
				}
			};

			RightPic = BitmapFactory.DecodeResource (this.Resources, Resource.Drawable.community_modsquad);
			LeftPic = BitmapFactory.DecodeResource (this.Resources,Resource.Drawable.community_modsquad);

			cellWidth = this.Resources.DisplayMetrics.WidthPixels / 2;
			ActionBar.SetBackgroundDrawable (((ApplicationState)Application).ActionBarBackground);

			ActionBar.SetDisplayHomeAsUpEnabled (true);
			ActionBar.SetHomeButtonEnabled (true);

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);

			LoadingOverlay.SetMessage (this.Resources.GetString (Resource.String.LoadingMessagesMessage));
			// The spinner cannot be cancelled; it is dismissed only at the start of DrawMessages.
			LoadingOverlay.SetCancelable (false);
			LoadingOverlay.Show ();

			// Fetching runs on a pool thread so OnCreate returns at once; FetchMessages returns to
			// the UI thread through RunOnUiThread.
			ThreadPool.QueueUserWorkItem (async o => {
				await FetchMessages ();
			});
		}

		private async Task FetchMessages(){
			// Profile pictures load on a pool thread, awaited before DrawMessages runs; a picture
			// that can't be downloaded leaves the built-in drawable.
			await Task.Run (() => {
				try {
					if (!string.IsNullOrEmpty(((ApplicationState)Application).Person.GetDefaultPic(true)))
						RightPic = Squareup.Picasso.Picasso.With(this).Load(((ApplicationState)Application).Person.Picture.DownloadUrl).Get();
					if(!string.IsNullOrEmpty(((ApplicationState)Application).PersonChosen.GetDefaultPic(true)))
						LeftPic = Squareup.Picasso.Picasso.With(this).Load(((ApplicationState)Application).PersonChosen.Picture.DownloadUrl).Get();
				} catch (Exception ex) {
					Console.WriteLine (ex);
				}
			});

			Dictionary<int,Message> myMessages = null;
			await Message.FetchMyMessages(((ApplicationState)Application).PersonChosen.Id).ContinueWith (msgs => {
				Console.WriteLine ("QUERY END");
				myMessages = new Dictionary<int,Message> ();
				var index = 0;
				// The fetched list is reversed and numbered from 0, so [c, b, a] is stored as 0:a,
				// 1:b, 2:c.
				foreach (var msg in msgs.Result.Reverse()) {
					try {
						// Each message has its own try block, so a failure is logged and the
						// remaining messages are still added.
						myMessages.Add (index++, msg);
						// Each unseen message sent to this member is flagged locally and saved on its
						// own pool thread, so a failed save is not retried and the thread still draws.
						if (!msg.Seen && msg.To.Id == ((ApplicationState)Application).Person.Id) {
							Console.WriteLine ("MARK AS SEEN");
							msg.Seen = true;
							ThreadPool.QueueUserWorkItem (async (o) => {
								try {
									await msg.Update ();
								} catch (Exception ex) {
									Console.WriteLine (ex);
								}
							});
						}
					} catch {
						Console.WriteLine ("[MESSAGE THREAD ACTIVITY] ERROR ADDING MESSAGE TO THREAD");
					}

				}
			});

			// Runs after the continuation has filled myMessages; views may only be touched on the
			// UI thread.
			RunOnUiThread(() => DrawMessages(myMessages));
		}

		private void DrawMessages(Dictionary<int,Message> msgs){
			Console.WriteLine ("DRAW MESSAGES: " + msgs.Count);

			// The spinner is removed before any rows are built.
			LoadingOverlay.Dismiss ();
			DateTime lastMessageWhen = DateTime.MinValue;
			foreach (var msg in msgs.Values) { // Messages

				View v = LayoutInflater.Inflate (Resource.Layout.MessageChat, ThreadContainer, false);
				RelativeLayout chatPhotoContainer = v.FindViewById<RelativeLayout> (Resource.Id.chatPhotoContainer); 
				TextView Message = v.FindViewById<TextView> (Resource.Id.Message); 
				Message.Text = msg.Body;

				ImageView PhotoView = v.FindViewById<ImageView> (Resource.Id.ProfilePic); 

				// Both parameter objects copy the photo container's layout parameters and then
				// override the sizes: 80 by 80 px for the picture, cellWidth + 30 for the bubble.
				RelativeLayout.LayoutParams messageParams = new RelativeLayout.LayoutParams (chatPhotoContainer.LayoutParameters);
				messageParams.Width = cellWidth+30;

				RelativeLayout.LayoutParams PhotoViewParams = new RelativeLayout.LayoutParams (chatPhotoContainer.LayoutParameters);
				PhotoViewParams.Width = 80;
				PhotoViewParams.Height = 80;

				// Senders are matched by Username. The signed-in person's messages sit on the
				// right with the text left of the picture; others sit on the left, and only their
				// picture opens a profile.
				if (msg.From.Value.Username == ((ApplicationState)Application).Person.Username) {
					PhotoViewParams.AddRule (LayoutRules.AlignParentRight);
					Message.SetBackgroundDrawable (this.Resources.GetDrawable (Resource.Drawable.bubblebluemirror));
					messageParams.AddRule (LayoutRules.LeftOf, Resource.Id.ProfilePic);
					messageParams.LeftMargin = 5;

					Console.WriteLine ("FROM SIGNED IN USER");
					PhotoView.SetImageBitmap(RightPic);
				} else {
					PhotoViewParams.AddRule (LayoutRules.AlignParentLeft);
					Message.SetBackgroundDrawable (this.Resources.GetDrawable (Resource.Drawable.bubblepink));
					messageParams.AddRule (LayoutRules.RightOf, Resource.Id.ProfilePic);
					messageParams.RightMargin = 5;

					Console.WriteLine ("TO SIGNED IN USER");
					PhotoView.SetImageBitmap(LeftPic);
					PhotoView.Click += GoToProfile;
				}
				PhotoView.LayoutParameters = PhotoViewParams;
				Message.LayoutParameters = messageParams;

				// EVENT nav
				ThreadContainer.AddView (v); // BUT here so user doesn't have to wait for all messages to load (smoother)

				// An event button follows the bubble when the message carries an event; msg1 gives
				// the click handler its own copy of the current message.
				if (msg.Event_From != null) {
					Button EventBtn = new Button (this);
					EventBtn.SetTextColor (Resources.GetColor (Resource.Color.white));
					EventBtn.SetText (Resource.String.view_event);
					EventBtn.SetBackgroundDrawable (this.Resources.GetDrawable (Resource.Drawable.EventsBtn));

					var msg1 = msg;

					EventBtn.Click += (sender, e) => {
						((ApplicationState) Application).ParentActivityStack.Push (this);
						((ApplicationState)Application).EventChosen = msg1.Event_From;
						Intent intentEvent = new Intent (this, typeof(EventProfileActivity));
						StartActivity (intentEvent);
					};

					ThreadContainer.AddView (EventBtn);
				}

				// A time label follows any message more than 30 minutes after the previous one,
				// and always the first, since the start is MinValue; 10:00, 10:20, 10:51 gives
				// labels after 10:00 and 10:51.
				if (msg.When > lastMessageWhen.AddMinutes (30)) { // Date
					TextView DateView = new TextView (this);
					// "m" is the month-day pattern and "t" the short time, both formatted for the
					// current culture.
					DateView.Text = msg.When.Date.ToString ("m") + " " + msg.When.ToString ("t");
					DateView.TextAlignment = TextAlignment.Center;
					DateView.Gravity = GravityFlags.CenterHorizontal;
					ThreadContainer.AddView (DateView);
				}
				lastMessageWhen = msg.When;

			}
			// Scroll to bottom
			ScrollView.Post (GoToBottomOfThread);
			ThreadContainer.Invalidate ();
		}

		private void GoToBottomOfThread(){
			ScrollView.ScrollTo (0, ThreadContainer.Bottom);
		}

		private void GoToProfile(object sender, EventArgs e){
			((ApplicationState) Application).ParentActivityStack.Push (this);
			// No extras are passed; the profile shown depends on application state.
			Intent act2 = new Intent (this, typeof(ProfileActivity));
			StartActivity (act2);
		}

		// STACK NAV
		private void NavigateUp()
		{
			// USE THE STACK TO DETERMINE PREVIOUS ACTIVITY CLASS
			if (((ApplicationState)Application).ParentActivityStack.Count > 0) {
				// A popped entry of another class is reached with NavigateUpTo; one of this class
				// uses the declared parent activity instead.
				var prevActivity = ((ApplicationState) Application).ParentActivityStack.Pop ();
				if (prevActivity.Class != this.Class) {
					Intent upIntent = new Intent (this, prevActivity.Class);
					NavUtils.NavigateUpTo (this, upIntent);
				} else {
					NavUtils.NavigateUpFromSameTask (this);
				}
			} else {
				// IF NO PARENT THEN THIS IS THE TOP ACTIVITY
				// FALL BACK TO HOME/DRAWER
				Intent resultIntent = new Intent ();
				// With an empty stack the activity finishes with a Canceled result carrying these
				// two extras.
				resultIntent.PutExtra ("RELOAD_MAIN_ACTIVITY", "YES");
				resultIntent.PutExtra ("SENDER", 4);
				SetResult (Result.Canceled, resultIntent);
				Finish ();
			}
		}

		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			switch(keyCode)
			{
			case Keycode.Back:
				NavigateUp();
				// Returning true keeps the default back handling from also finishing the activity.
				return true;          
			}
			return base.OnKeyDown(keyCode,e);
		}

			// ACTION BAR
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Every menu item, including the home button, navigates up.
			NavigateUp ();
			return base.OnOptionsItemSelected(item);
		}

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			// The menu is cleared before inflating, since this runs each time it is prepared and
			// would otherwise add the items again.
			menu.Clear();
			this.MenuInflater.Inflate(Resource.Menu.back_menu, menu);          
			return base.OnPrepareOptionsMenu(menu);
		}

	} // End class
	/// <summary>
	/// First screen of the new-event flow, shown as step 0 of 6 in the progress bar.
	/// </summary>
	public class NewEventNameFragment : Fragment
	{
		private EditText EventName;
		private EditText EventDescription;
		private View view;
		private Context context;
		private ProgressDialog LoadingOverlay;
		private RelativeLayout ContentContainer;

		public NewEventNameFragment(Context c): base()
		{
			context = c;
		}

		public NewEventNameFragment ()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			view = inflater.Inflate (Resource.Layout.NewEventNameFragment, container, false);
			// Android recreates a fragment through the parameterless constructor; its context is then the activity.
			context = context ?? Activity;

			LoadingOverlay = new ProgressDialog (context);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage(Resources.GetString(Resource.String.loading_overlay));
			LoadingOverlay.SetCancelable(false);

			// New flow bar
			LinearLayout progressContainer = view.FindViewById<LinearLayout> (Resource.Id.event_progress);
			var progressSteps = ImageService.DrawProgress (context, 0, 6);
			foreach (ImageView step in progressSteps)
				progressContainer.AddView (step);

			ContentContainer = view.FindViewById<RelativeLayout> (Resource.Id.ContentContainer);
			EventName = view.FindViewById<EditText>(Resource.Id.event_name);
			EventDescription = view.FindViewById<EditText>(Resource.Id.event_description);
			Button Continue = view.FindViewById<Button>(Resource.Id.continue_button);
			Button Back = view.FindViewById<Button>(Resource.Id.back_button);

			// Tapping the empty background hides the keyboard.
			ContentContainer.Click += (sender, e) => {
				AndroidService.HideKeyboard (EventDescription,context);
			};

			Continue.Click += Validate;
			// Back assumes the hosting activity is a DrawerMenuActivity and selects its drawer
			// item 1.
			Back.Click += (sender, e) => {
				((DrawerMenuActivity)Activity).SelectItem(1);
			};

			return view;
		}

		private void Validate(object sender, EventArgs e){
			// Both fields must be non-empty; whitespace alone passes. The new Event goes into
			// shared state for the next screen to read.
			if (!String.IsNullOrEmpty (EventName.Text) && !String.IsNullOrEmpty (EventDescription.Text)) {
				// Send to when activity
				// Save Event to context
				Event NewEvent = new Event {
					Title = EventName.Text,
					Description = EventDescription.Text
				};
				((ApplicationState) Activity.Application).EventChosen = NewEvent;
				Intent act2 = new Intent (context, typeof(NewEventWhenActivity));
				StartActivity (act2);
			} else
				Toast.MakeText (context, context.Resources.GetString (Resource.String.event_blank), ToastLength.Long).Show();
		}
			

	} // End class
}
