/*
 * Lets the user change the title and description of the event held in
 * ApplicationState.EventChosen. OnCreate fills both inputs from that event and wires the Save
 * button to Validate. Validate writes both values onto the shared event, awaits Update and then
 * navigates up, or puts the old values back when the save throws. The shared FindMenu layout is
 * inflated, its items are looked up in OnCreateOptionsMenu, and all of them are hidden so only the
 * up arrow remains; Back and any menu item both navigate up.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Content.PM;
using Android.Locations;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Support.V4.View;
using Caldalor.Core;
using Java.Text;
using Java.Util;

namespace Caldalor.Droid
{

    [Activity(Label = "EditEventNameActivity", ScreenOrientation = ScreenOrientation.Portrait, Icon = "@drawable/events")]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.EditEventActivity")]		
	public class EditEventNameActivity : Activity
	{
		private TextView Name;
		private TextView Description;
		private Button Save;
		/// <summary>
		/// The menu item fields stay null until OnCreateOptionsMenu fills them, so
		/// OnPrepareOptionsMenu must not run before it.
		/// </summary>
		private IMenuItem PeopleFavoritesAction;
		private IMenuItem PeopleFilterAction;
		private IMenuItem EventFilterAction;
		private IMenuItem EventAgendaAction;
		private IMenuItem EventCreateAction;
		private IMenuItem AgendaEventAction;
		private IMenuItem MessageSendAction;
		private IMenuItem PeopleToggleAction;
		private IMenuItem EventToggleAction;
		private IMenuItem FavoritesPeopleAction;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.EditEventName);

			// The screen title is read once here, so it keeps showing the old title while the name
			// input is being edited.
			Title = ((ApplicationState) Application).EventChosen.Title;

			//Initialize Styles
			ActionBar.SetBackgroundDrawable(
				((ApplicationState) Application).ActionBarBackground
			);
			ActionBar.SetDisplayHomeAsUpEnabled (true);			
			ActionBar.SetHomeButtonEnabled (true);

			Name = FindViewById<TextView>(Resource.Id.eventNameNameInput);
			Description = FindViewById<TextView>(Resource.Id.eventNameDescriptionInput);
			Save = FindViewById<Button> (Resource.Id.eventNameSave);

			// The form starts filled from the chosen event, so saving unchanged text writes the
			// same values back.
			Name.Text = ((ApplicationState)Application).EventChosen.Title;
			Description.Text = ((ApplicationState)Application).EventChosen.Description;

			//On Validate
			Save.Click += Validate;
		}

		/// <summary>
		/// Both inputs must be non-empty; if either is empty, the event is not touched and the
		/// required-fields notice is shown instead.
		/// </summary>
		async void Validate (object sender, EventArgs e)
		{
			//Update values only if not null
			if (!string.IsNullOrEmpty(Name.Text) && !string.IsNullOrEmpty(Description.Text))
			{
				// The current values are copied before the inputs overwrite them, because the
				// catch block needs them to roll back.
				var oldTitle = ((ApplicationState)Application).EventChosen.Title;
				var oldDescription = ((ApplicationState)Application).EventChosen.Description;
				((ApplicationState)Application).EventChosen.Title = Name.Text;
				((ApplicationState)Application).EventChosen.Description = Description.Text;

				// Title and Description are assigned to the shared event before Update; a failed
				// save puts the old values back while the network error notice is shown.
				try
				{
					// NavigateUp runs only after Update completes, and it sits inside the try, so
					// an exception from it would also roll back the values.
					await ((ApplicationState) Application).EventChosen.Update ();
					AndroidService.NavigateUp (this, false);
				}
				catch
				{
					((ApplicationState)Application).EventChosen.Title = oldTitle;
					((ApplicationState)Application).EventChosen.Description = oldDescription;
					Toast.MakeText(this, this.Resources.GetString(Resource.String.networkError),  ToastLength.Short).Show();
				}
			}
			else{
				// Here nothing was assigned, so there is nothing to roll back.
				Toast.MakeText(this, this.Resources.GetString(Resource.String.requiredFields),  ToastLength.Short).Show();
			}
		}

		/// <summary>
		/// Back is routed through NavigateUp so it matches the action bar arrow instead of just
		/// finishing the activity.
		/// </summary>
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				AndroidService.NavigateUp (this, false);
				return true;
			}

			return base.OnKeyDown(keyCode, e);
		}

		/// <summary>
		/// Every item navigates up, not only the home arrow, because OnPrepareOptionsMenu hides all
		/// the other items.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			AndroidService.NavigateUp (this, false);

			return base.OnOptionsItemSelected (item);
		}

		/// <summary>
		/// The same item lookups as the other edit screens; OnPrepareOptionsMenu depends on every
		/// field set here being non-null.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.FindMenu, menu);

			EventFilterAction = menu.FindItem (Resource.Id.eventFilterItemSelectType);
			EventAgendaAction = menu.FindItem (Resource.Id.goToAgendaItemViewEvents);
			EventCreateAction = menu.FindItem (Resource.Id.createEventItemViewEvents);
			AgendaEventAction = menu.FindItem (Resource.Id.goToAgendaItemAgenda);
			PeopleFilterAction = menu.FindItem(Resource.Id.peopleFilterItemSelectTimeframe);
			PeopleFavoritesAction = menu.FindItem(Resource.Id.goToPeopleFavItemSelectTimeframe);
			FavoritesPeopleAction = menu.FindItem (Resource.Id.goToPeopleItemMyFavorites);
			MessageSendAction = menu.FindItem (Resource.Id.actionSendMessage);
			PeopleToggleAction = menu.FindItem (Resource.Id.toggle_people);
			EventToggleAction = menu.FindItem (Resource.Id.toggle_event);

			// MessageSendAction is hidden once here, while the other nine items are hidden on each
			// preparation.
			MessageSendAction.SetVisible (false);

			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnPrepareOptionsMenu (IMenu menu)
		{
			// Hiding runs on every preparation, so the items stay hidden after the menu is
			// invalidated.
			EventFilterAction.SetVisible (false);
			EventAgendaAction.SetVisible (false);
			EventCreateAction.SetVisible (false);
			AgendaEventAction.SetVisible (false);
			PeopleFilterAction.SetVisible (false);
			PeopleFavoritesAction.SetVisible (false);
			FavoritesPeopleAction.SetVisible (false);
			PeopleToggleAction.SetVisible (false);
			EventToggleAction.SetVisible (false);

			return base.OnPrepareOptionsMenu (menu);
		}

	}
}
