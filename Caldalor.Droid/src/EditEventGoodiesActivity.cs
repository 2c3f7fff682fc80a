/*
 * Lets the user edit the website of the event held in ApplicationState.EventChosen. OnCreate
 * pre-fills the text box from that event and wires the save button to Validate. Validate writes
 * the new website onto the shared event object, awaits its Update and navigates up; if Update
 * throws, it puts the old value back and shows a network error toast. The Back key and any options
 * item also navigate up without saving. OnCreateOptionsMenu inflates a shared menu and keeps
 * references to its items so that OnPrepareOptionsMenu can hide them.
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

    [Activity(Label = "EditEventTypeActivity", ScreenOrientation = ScreenOrientation.Portrait, Icon = "@drawable/events")]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.EditEventActivity")]	
	public class EditEventGoodiesActivity : Activity
	{
		/// <summary>
		/// Looked up as an EditText in OnCreate and read by Validate; it is typed as TextView
		/// because only Text is used.
		/// </summary>
		private TextView Website;
		/// <summary>
		/// These menu-item fields are set in OnCreateOptionsMenu and hidden in
		/// OnPrepareOptionsMenu, which Android calls after the menu is created; until then they are
		/// null.
		/// </summary>
		private IMenuItem	PeopleFavoritesAction;
		private IMenuItem	PeopleFilterAction;
		private IMenuItem	EventFilterAction;
		private IMenuItem	EventAgendaAction;
		private IMenuItem	EventCreateAction;
		private IMenuItem	AgendaEventAction;
		private IMenuItem	MessageSendAction;
		private IMenuItem	PeopleToggleAction;
		private IMenuItem	EventToggleAction;
		private IMenuItem	FavoritesPeopleAction;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.EditEventGoodies);

			// EventChosen on the shared ApplicationState supplies the title and the pre-filled
			// website, and it is the object that Validate changes and updates.
			Title = ((ApplicationState) Application).EventChosen.Title;

			//Initialize Styles
			ActionBar.SetBackgroundDrawable(
				((ApplicationState) Application).ActionBarBackground
			);
			ActionBar.SetDisplayHomeAsUpEnabled (true);
			ActionBar.SetHomeButtonEnabled (true);

			Website = FindViewById<EditText>(Resource.Id.eventGoodiesWebsite);
			var save = FindViewById<Button>(Resource.Id.eventGoodiesSave);

			//Pre fill form
			if (!String.IsNullOrEmpty (((ApplicationState) Application).EventChosen.Website)) {
				Website.Text = ((ApplicationState) Application).EventChosen.Website;
			}

			//Save new changes
			save.Click += Validate;
		}


		async void Validate (object sender, EventArgs e)
		{
			// Empty text is ignored: nothing is saved, no message is shown and the screen stays
			// open.
			if (!String.IsNullOrEmpty(Website.Text))
			{
				var oldWebsite = ((ApplicationState) Application).EventChosen.Website;
				((ApplicationState) Application).EventChosen.Website = Website.Text;

				// The event object is changed before Update runs; on a network failure it gets its
				// old website back, as the record still has it.
				try
				{
					await ((ApplicationState) Application).EventChosen.Update ();
					// This line is reached only when Update completed without throwing.
					AndroidService.NavigateUp (this, false);
				}
				catch
				{
					((ApplicationState) Application).EventChosen.Website = oldWebsite;
					Toast.MakeText(this, this.Resources.GetString(Resource.String.networkError),  ToastLength.Short).Show();
				}
			}
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// Back is consumed by returning true, so the base handling does not also run; the
			// screen leaves through NavigateUp without saving, just as the Up button does.
			if (keyCode == Keycode.Back)
			{
				AndroidService.NavigateUp (this, false);
				return true;
			}

			return base.OnKeyDown(keyCode, e);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Every selected item navigates up, not only Home; the cached items are hidden in
			// OnPrepareOptionsMenu.
			AndroidService.NavigateUp (this, false);

			return base.OnOptionsItemSelected (item);
		}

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

			// The send-message item is hidden once, at creation; the other cached items are hidden
			// again each time the menu is prepared.
			MessageSendAction.SetVisible (false);

			return base.OnCreateOptionsMenu (menu);
		}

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

			return base.OnPrepareOptionsMenu (menu);
		}

	}
}
