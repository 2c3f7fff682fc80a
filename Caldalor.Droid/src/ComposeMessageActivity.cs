/*
 * Lets the user write a text and save it through Kinvey as Message records, addressed to a chosen
 * person, to the chosen event's creator or to each of its attendees, as the MESSAGE_TO intent
 * extra selects. OnCreate keeps that extra in MessageTo, which both the title switch and
 * ValidateAndSend read. Sender, recipients and event come from the shared ApplicationState
 * (Person, PersonChosen, EventChosen). The Send menu item shows a blocking spinner and starts the
 * async send. The send method's result decides whether the screen navigates up with a success
 * toast or stays with Send shown again. Back, and every other menu item, go through NavigateUp,
 * which prefers the activity popped from ApplicationState.ParentActivityStack over the manifest
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Support.V4.App;
using Caldalor.Core;
using Kinvey.Core;

namespace Caldalor.Droid
{
    /// <summary>
    /// Portrait only; the PARENT_ACTIVITY metadata below is where NavUtils.NavigateUpFromSameTask
    /// leads when NavigateUp finds no other activity to return to.
    /// </summary>
    [Activity(
        Label = "New Messages",
        Icon = "@drawable/messages",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
    public class ComposeMessageActivity : Activity
    {
        EditText Body;
        /// <summary>
        /// Handles to items of the shared DrawerMenu, set in OnCreateOptionsMenu; only
        /// MessageSendAction is used after that, to show or hide Send.
        /// </summary>
        IMenuItem PeopleFavoritesAction, PeopleFilterAction,
            EventFilterAction, EventAgendaAction, EventCreateAction, AgendaEventAction,
            MessageSendAction, PeopleToggleAction, EventToggleAction, FavoritesPeopleAction;
        /// <summary>
        /// Non-cancelable spinner shown while a send runs; ValidateAndSend dismisses it at the end
        /// of every path it finishes.
        /// </summary>
        ProgressDialog LoadingOverlay;
        /// <summary>
        /// Recipient mode from the MESSAGE_TO extra, compared with the three constants below; null
        /// or any other value matches none of them.
        /// </summary>
        string MessageTo;
        const string Individual = "INDIVIDUAL", EventHost = "EVENT_HOST", EventAttendees = "EVENT_ATTENDEES";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.MessageSendingLayout);
            ActionBar.SetBackgroundDrawable(((ApplicationState)this.Application).ActionBarBackground);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetHomeButtonEnabled(true);

            this.LoadingOverlay = new ProgressDialog(this);
            this.LoadingOverlay.Indeterminate = true;
            this.LoadingOverlay.SetProgressStyle(ProgressDialogStyle.Spinner);
            this.LoadingOverlay.SetMessage(this.Resources.GetString(Resource.String.SendingMessage));
            this.LoadingOverlay.SetCancelable(false);

            Body = FindViewById<EditText>(Resource.Id.MessageText);
            // The keyboard opens at once on the body field; OnOptionsItemSelected hides it again.
            AndroidService.ShowKeyboard(this.Body, this);
            
            this.MessageTo = Intent.GetStringExtra("MESSAGE_TO");
            // Only sets the title; an unknown or missing mode keeps the activity label, and
            // ValidateAndSend later sends nothing for it.
            switch (this.MessageTo)
            {
                case Individual:
                    // For example, a chosen person named Ana gives the ComposeMessageTo string, a
                    // space, then Ana.
                    this.Title = this.Resources.GetString(Resource.String.ComposeMessageTo) + " "
                        + ((ApplicationState)this.Application).PersonChosen.FirstName;
                    break;
                case EventHost:
                    this.Title = this.Resources.GetString(Resource.String.ComposeMessageTo) + " " 
                        + this.Resources.GetString(Resource.String.PerformanceHost);
                    break;
                case EventAttendees:
                    this.Title = this.Resources.GetString(Resource.String.ComposeMessageTo) + " "
                        + this.Resources.GetString(Resource.String.AttendeesLabel);
                    break;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The menu resource is shared with other screens, so every item but Send is hidden
            // here; nine items are turned off.
            MenuInflater.Inflate(Resource.Menu.DrawerMenu, menu);
            MessageSendAction = menu.FindItem(Resource.Id.action_messageSend);
            MessageSendAction.SetVisible(true);
            EventFilterAction = menu.FindItem(Resource.Id.action_eventFilter);
            EventFilterAction.SetVisible(false);
            EventAgendaAction = menu.FindItem(Resource.Id.action_eventAgenda);
            EventAgendaAction.SetVisible(false);
            EventCreateAction = menu.FindItem(Resource.Id.action_eventCreate);
            EventCreateAction.SetVisible(false);
            AgendaEventAction = menu.FindItem(Resource.Id.action_agendaEvent);
            AgendaEventAction.SetVisible(false);
            PeopleFilterAction = menu.FindItem(Resource.Id.action_peopleFilter);
            PeopleFilterAction.SetVisible(false);
            PeopleFavoritesAction = menu.FindItem(Resource.Id.action_peopleFavorites);
            PeopleFavoritesAction.SetVisible(false);
            FavoritesPeopleAction = menu.FindItem(Resource.Id.action_favoritesPeople);
            FavoritesPeopleAction.SetVisible(false);
            PeopleToggleAction = menu.FindItem(Resource.Id.action_peopleToggle);
            PeopleToggleAction.SetVisible(false);
            EventToggleAction = menu.FindItem(Resource.Id.action_eventToggle);
            EventToggleAction.SetVisible(false);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // ValidateAndSend is async void and returns at its first await, so the overlay stays
            // up until ValidateAndSend dismisses it itself.
            if (item.ItemId == Resource.Id.action_messageSend)
            {
                this.LoadingOverlay.Show();
                ValidateAndSend();
            }
            else
            {
                // Any other item, including the action bar home/up button, leaves the screen.
                NavigateUp();
            }

            AndroidService.HideKeyboard(Body, this);
            // Hidden after any item is picked, so Send cannot be pressed again while a send is
            // running; an empty body sends nothing and keeps it.
            MessageSendAction.SetVisible(string.IsNullOrEmpty(this.Body.Text));
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back takes the same stack-based route as up and is consumed by returning true.
            if (keyCode == Keycode.Back)
            {
	            NavigateUp();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        private void NavigateUp()
        {
            // The entry is popped even when it names this same class, so a self entry is dropped
            // and navigation falls through to the manifest parent.
            if (((ApplicationState)this.Application).ParentActivityStack.Count > 0)
            {
                var lastActivity = ((ApplicationState)this.Application).ParentActivityStack.Pop();
                if (lastActivity.Class != this.Class)
                {
                    Intent upIntent = new Intent(this, lastActivity.Class);
                    NavUtils.NavigateUpTo(this, upIntent);
                    return;
                }
            }

            // Reached with an empty stack or when the popped entry was this screen; the
            // PARENT_ACTIVITY metadata then decides the target.
            NavUtils.NavigateUpFromSameTask(this);
        }

        private async void ValidateAndSend()
        {
            // An empty body shows an error toast and sends nothing; OnOptionsItemSelected keeps
            // Send visible for it.
            if (!string.IsNullOrEmpty(this.Body.Text))
            {
                bool sent = false;
                // An unknown mode leaves sent false, so Send is shown again with no toast.
                switch (this.MessageTo)
                {
                    case Individual:
                        sent = await this.SendToPerson();
                        break;
                    case EventHost:
                        sent = await this.SendToHost();
                        break;
                    case EventAttendees:
                        sent = await this.SendToAttendees();
                        break;
                }

                // Each send method shows its own errors with a toast; after a failed save the
                // screen stays, with the text, and Send is offered again.
                if (sent)
                {
                    NavigateUp();

                    Toast.MakeText(this, this.Resources.GetString(Resource.String.MessageSent), ToastLength.Short).Show();
                }
                else MessageSendAction.SetVisible(true);
            }
            else Toast.MakeText(this, this.Resources.GetString(Resource.String.ReplyingMessageError),
                ToastLength.Short).Show();

            // Reached after both branches, so the overlay shown by OnOptionsItemSelected closes
            // whether the send worked, failed or was refused for an empty body.
            this.LoadingOverlay.Dismiss();
        }

        /// <summary>
        /// Each send method returns false when a save failed, after a connectivity toast.
        /// </summary>
        private async Task<bool> SendToPerson()
        {
            // The sender is the signed-in ApplicationState.Person and the recipient PersonChosen,
            // both given only by id; When is the device's local time and Seen starts false.
            Message message = new Message();
            message.To = new KinveyReference<Person>() { Id = ((ApplicationState)this.Application).PersonChosen.Id };
            message.Body = this.Body.Text;
            message.When = DateTime.Now;
            message.Seen = false;
            message.From = new KinveyReference<Person>() { Id = ((ApplicationState)this.Application).Person.Id };

            try
            {
                await message.Save();
            }
            catch
            {
                Toast.MakeText(this, this.Resources.GetString(Resource.String.ConnectivityIssue),
                    ToastLength.Long).Show();
                return false;
            }

            return true;
        }

        private async Task<bool> SendToHost()
        {
            Message message = new Message();
            // The recipient is the id recorded as the event's creator in its Kinvey access-control
            // data.
            message.To = new KinveyReference<Person>() { Id = ((ApplicationState)this.Application).EventChosen.KinveyAccessControl.Creator };
            // The body gets an event header; e.g. title Jazz Night and text Hi give the
            // HeaderPerformance string, a space, Jazz Night:, a blank line, then Hi.
            message.Body = this.Resources.GetString(Resource.String.HeaderPerformance) + " "
                + ((ApplicationState)this.Application).EventChosen.Title + ":\n\n" + this.Body.Text;
            message.When = DateTime.Now;
            message.Seen = false;
            message.From = new KinveyReference<Person>() { Id = ((ApplicationState)this.Application).Person.Id };
            // Event_From links the message to the event, which the person-to-person message does
            // not set.
            message.Event_From = ((ApplicationState)this.Application).EventChosen;

            try
            {
                await message.Save();
            }
            catch
            {
                Toast.MakeText(this, this.Resources.GetString(Resource.String.ConnectivityIssue),
                    ToastLength.Long).Show();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves one separate message per attendee, one after another. A failed save shows a toast
        /// and moves on to the next attendee, and false is returned. An empty attendee list sends
        /// nothing. A failed attendee search shows the toast and sends nothing.
        /// </summary>
        private async Task<bool> SendToAttendees()
        {
            List<Attendee> attendees;
            try
            {
                // A failed attendee search returns false, so ValidateAndSend keeps the screen and
                // shows Send again.
                attendees = await ((ApplicationState)this.Application).EventChosen.Attendees();
            }
            catch
            {
                Toast.MakeText(this, this.Resources.GetString(Resource.String.ConnectivityIssue),
                    ToastLength.Long).Show();
                return false;
            }
            // Starts true, so an empty attendee list counts as sent: the screen navigates up with
            // the success toast.
            bool sent = true;
            foreach (var attendee in attendees)
            {
                Message message = new Message();
                // The attendee's own Person reference is the recipient as is; each message gets
                // its own DateTime.Now.
                message.To = attendee.Person;
                message.Body = this.Resources.GetString(Resource.String.HeaderPerformance) + " "
                    + ((ApplicationState)this.Application).EventChosen.Title + ":\n\n" + this.Body.Text;
                message.When = DateTime.Now;
                message.Seen = false;
                message.From = new KinveyReference<Person>() { Id = ((ApplicationState)this.Application).Person.Id };
                message.Event_From = ((ApplicationState)this.Application).EventChosen;

                try
                {
                    await message.Save();
                }
                catch
                {
                    // One toast per failed attendee, so several failures show several toasts;
                    // messages already saved stay saved.
                    Toast.MakeText(this, this.Resources.GetString(Resource.String.ConnectivityIssue),
                        ToastLength.Long).Show();
                    sent = false;
                }
            }

            // False if any single save failed, even when others succeeded.
            return sent;
        }
    }
}
