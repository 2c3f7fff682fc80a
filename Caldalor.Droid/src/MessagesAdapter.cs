/*
 * Shows one row per message from a dictionary whose keys must be the row positions 0 to Count-1.
 * Each row is inflated fresh, tinted from a three-colour rotation, and marked unread only when the
 * current user is its recipient and has not seen it. Touching a row stores its position, view and
 * message in shared fields and sets ApplicationState.PersonChosen to the other party. The event
 * then goes to a gesture detector that calls back into this adapter. A fling toggles that row's
 * delete button, and a single tap marks the message seen and opens MessageThreadActivity, both
 * reading the fields just set.
 */
using System;
using Android.Content;
using System.Collections.Generic;
using Caldalor.Core;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.App;
using System.Threading;

namespace Caldalor.Droid
{
	public class MessagesAdapter : BaseAdapter, Android.Views.GestureDetector.IOnGestureListener
	{
		Context context;
		Dictionary<int, Message> MessagesDict;

		int ColorIndex=0;
		/// <summary>
		/// Position, View and MessageClicked describe the last touched row, and the gesture
		/// callbacks rely on the touch handler having set them first.
		/// </summary>
		int Position;
		View View;
		ProgressDialog LoadingOverlay;
		Message MessageClicked;


		/// <summary>
		/// The dictionary is kept by reference, so Count and GetView see later changes to it when
		/// the list redraws.
		/// </summary>
		public MessagesAdapter(Context c, Dictionary<int, Message> msgs)
		{
			context = c;
			ColorIndex = 0;
			MessagesDict = msgs;
			LoadingOverlay = new ProgressDialog (context);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage (context.Resources.GetString(Resource.String.loadingOverlay));
			LoadingOverlay.SetCancelable (false);
		}
		#region implemented abstract members of BaseAdapter

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return 0;
		}
		public override int Count
		{
			get
			{
				return this.MessagesDict.Count;
			}
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A new row is inflated on every call and convertView is not reused, so each row gets
			// its own touch handler and gesture detector.
			View view = LayoutInflater.FromContext (context).Inflate (Resource.Layout.Messages_ListView_Template, parent, false);

			var Color = view.FindViewById<LinearLayout> (Resource.Id.MessageColor);
			var From = view.FindViewById<TextView> (Resource.Id.FromMessage);
			var Message = view.FindViewById<TextView> (Resource.Id.ActualMessage);
			var EmailIcon = view.FindViewById<ImageView> (Resource.Id.MessageNotSeenIcon);

			// Only a message addressed to the current user can show as unread; a message the user
			// sent keeps the white background whatever its Seen flag.
			if (!MessagesDict [position].Seen && MessagesDict [position].To.Value.Username == ((ApplicationState)context.ApplicationContext).Person.Username) {

				//background color
				view.SetBackgroundResource(Resource.Color.WitheTransparentLight);
				//show icon
				EmailIcon.Visibility = ViewStates.Visible;
			} else {

				view.SetBackgroundColor(Android.Graphics.Color.White);
				EmailIcon.Visibility = ViewStates.Invisible;
			}
			// The strip colour depends on how many rows were built before this one, not on
			// position: rows built in turn get yellow-orange, green, pale blue, then yellow-orange
			// again.
			Color.SetBackgroundColor (GetNextColor ());
			// The name shown is always the other party: the sender for incoming messages and the
			// recipient for outgoing ones.
			if (MessagesDict [position].To.Value.Username == ((ApplicationState)context.ApplicationContext).Person.Username) {
				From.Text = MessagesDict [position].From.Value.FirstName;
			} else {
				From.Text = MessagesDict [position].To.Value.FirstName;
			}
			
			Message.Text = MessagesDict [position].Body;

			// Every row's detector reports to this same adapter, which is why the handler records
			// the row before forwarding the event.
			GestureDetector _gestureDetector = new GestureDetector (this);
			view.Touch += (object sender, View.TouchEventArgs e) => {

				Position = position;
				View = view;
				MessageClicked = MessagesDict[position];

				if(MessagesDict[position].To.Value.Username == ((ApplicationState)context.ApplicationContext).Person.Username){
					((ApplicationState)context.ApplicationContext).PersonChosen = MessagesDict[position].From.Value;
				}else{
					((ApplicationState)context.ApplicationContext).PersonChosen = MessagesDict[position].To.Value;
				}

				// The event is forwarded last, so OnFling and OnSingleTapUp see this row's fields.
				_gestureDetector.OnTouchEvent(e.Event);
			};
			return view;
		}
		public bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			// The button is looked up in the last touched row's view, not in the row that was
			// built last.
			var delete = View.FindViewById<Button> (Resource.Id.DeleteMessageButton);
			delete.Visibility=delete.Visibility!=ViewStates.Invisible ? ViewStates.Invisible : ViewStates.Visible;
			// Removing the handler before adding it keeps exactly one DeleteMessage handler on the
			// button. For example, two flings show and then hide the button, and it still has one
			// handler.
			delete.Click -= DeleteMessage;
			delete.Click += DeleteMessage;
			return true;
		}
		void DeleteMessage(object sender, EventArgs e)
		{

			// The message of the last touched row is taken now, before another row can be touched.
			var message = MessagesDict[Position];
			// The delete runs on a thread-pool thread, and only the error toast is posted back to
			// the UI thread.
			ThreadPool.QueueUserWorkItem (async o => {

				// Deletes the message; the list is not refreshed here. A failed delete is told.
				try {
					await message.Delete(((ApplicationState)context.ApplicationContext).Person.Id);
				} catch {
					((Activity)context).RunOnUiThread (() => Toast.MakeText (context, context.Resources.GetString (Resource.String.error_message), ToastLength.Long).Show ());
				}
				
			});

		}
		public bool OnSingleTapUp (MotionEvent e)
		{
			ThreadPool.QueueUserWorkItem (async o => {
				// Only an unseen message addressed to the current user is marked. Seen is set
				// locally before the update and stays true even if the update fails, because that
				// failure is ignored.
				if (MessageClicked.To.Value.Username == ((ApplicationState)context.ApplicationContext).Person.Username && MessageClicked.Seen == false) {
					//get the message and modify it
					MessageClicked.Seen = true;
					try{
						await MessageClicked.Update();
					}catch{
					}

				}

				// The activity is started after the update attempt, in the same work item. The
				// other party was already stored in ApplicationState.PersonChosen by the touch
				// handler.
				Intent intent = new Intent (context, typeof(MessageThreadActivity));

				((Activity)context).StartActivityForResult (intent, 0);
			});
			return true;
		}

		/// <summary>
		/// The remaining gesture callbacks do nothing, and OnDown and OnScroll return false, so
		/// those events are not consumed here.
		/// </summary>
		public bool OnDown (MotionEvent e)
		{
			return false;
		}

		public void OnLongPress (MotionEvent e)
		{
			return;
		}

		public bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			return false;
		}

		public void OnShowPress (MotionEvent e)
		{
			return;
		}
		#endregion
		/// <summary>
		/// The colour comes from a fixed three-step rotation; the default branch
		/// is reached only if ColorIndex leaves 0 to 2.
		/// </summary>
		private Android.Graphics.Color GetNextColor(){

			switch (ColorIndex) {
			case 0:
				ColorIndex ++;
				return context.Resources.GetColor(Resource.Color.YellowOrange);
			case 1:
				ColorIndex ++;
				return context.Resources.GetColor(Resource.Color.MediumLightGreen);
			case 2:
				ColorIndex = 0;
				return context.Resources.GetColor(Resource.Color.MediumPaleBlue);
			default:
				return context.Resources.GetColor(Resource.Color.MediumLightGreen);

			}
		}

	}
}
