/*
 * Lets the user change the type and cost of the event held in ApplicationState.EventChosen.
 * OnCreate fills a grid of type glyphs from two parallel drawable arrays and builds one cell per
 * string in the eventCost resource array. Grid clicks set EventTypeChosen and the type label.
 * Cost-cell clicks mark one cell and fill the cost text either directly or through a flat-rate or
 * range dialog. Validate requires both texts, writes them onto the shared event, awaits Update and
 * navigates up, restoring the old values if Update throws. Back and any options item leave without
 * saving, and the menu code hides the cached items of a shared menu.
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
	public class EditEventTypeActivity : Activity
	{
		private GridView EventTypeGrid;
		private TextView EventTypeInput;
		private TextView EventCostInput;
		private LinearLayout EventCostContainer;
		/// <summary>
		/// Starts as the event's current type, so saving without touching the grid keeps that type;
		/// only EventTypeClicked changes it afterwards.
		/// </summary>
		private EventType EventTypeChosen;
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

		/// <summary>
		/// Unselected glyphs. Index i here, in TypeGlyphsOn and in ApplicationState.EventTypes must
		/// name the same type, because one grid position indexes all three; both arrays hold 15
		/// entries.
		/// </summary>
		readonly int[] TypeGlyphsOff = new int[]
		{
			Resource.Drawable.gy_nightlife, 
			Resource.Drawable.gy_music, 
			Resource.Drawable.gy_art, 
			Resource.Drawable.gy_dining, 
			Resource.Drawable.gy_educational, 
			Resource.Drawable.gy_literary, 
			Resource.Drawable.gy_volunteer, 
			Resource.Drawable.gy_networking, 
			Resource.Drawable.gy_family, 
			Resource.Drawable.gy_rally, 
			Resource.Drawable.gy_athletics, 
			Resource.Drawable.gy_outdoors, 
			Resource.Drawable.gy_petfriendly,
			Resource.Drawable.gy_festival,
			Resource.Drawable.gy_other
		};
			
		readonly int[] TypeGlyphsOn = new int[]
		{
			Resource.Drawable.gn_nightlife, 
			Resource.Drawable.gn_music, 
			Resource.Drawable.gn_art, 
			Resource.Drawable.gn_dining, 
			Resource.Drawable.gn_educational, 
			Resource.Drawable.gn_literary, 
			Resource.Drawable.gn_volunteer, 
			Resource.Drawable.gn_networking, 
			Resource.Drawable.gn_family, 
			Resource.Drawable.gn_rally, 
			Resource.Drawable.gn_athletics, 
			Resource.Drawable.gn_outdoors, 
			Resource.Drawable.gn_petfriendly,
			Resource.Drawable.gn_festival,
			Resource.Drawable.gn_other
		};

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.EditEventType);

			Title = ((ApplicationState) Application).EventChosen.Title;

			//Initialize Styles
			ActionBar.SetBackgroundDrawable(
				((ApplicationState) Application).ActionBarBackground
			);
			ActionBar.SetDisplayHomeAsUpEnabled (true);
			ActionBar.SetHomeButtonEnabled (true);				

			EventTypeInput = FindViewById<TextView>(Resource.Id.eventTypeTypeInput);
			EventTypeGrid = FindViewById<GridView>(Resource.Id.eventTypeGrid);
			EventCostInput = FindViewById<TextView>(Resource.Id.eventTypeCostInput);
			var save = FindViewById<Button> (Resource.Id.eventTypeSave);

			// The adapter receives the on and off arrays, and EventTypeClicked later swaps the
			// same resources onto the grid's image views.
			EventTypeGrid.Adapter = new EventTypeFilterAdapter (this, TypeGlyphsOn, TypeGlyphsOff);
			EventTypeGrid.ItemClick += EventTypeClicked;

			EventTypeChosen = ((ApplicationState) Application).EventChosen.EventType;
			// The label shows Description() unchanged here, but in lower case after a grid click.
			EventTypeInput.Text = ((ApplicationState) Application).EventChosen.EventType.Description();
			// The cost appears as its stored string; DrawCostTable colors a cell's marker only
			// when that cell is clicked.
			EventCostInput.Text = ((ApplicationState) Application).EventChosen.Cost;
			DrawCostTable ();

			//Save new Event type and Cost
			save.Click += Validate;
		}

		async void Validate (object sender, EventArgs e)
		{
			// The label text is checked rather than EventTypeChosen. A range dialog saved with
			// both boxes empty clears the cost text, so the save falls into the else branch.
			if (!string.IsNullOrEmpty(EventTypeInput.Text) && !string.IsNullOrEmpty(EventCostInput.Text))
			{
				// Both old values are kept first so that the catch can restore the pair together.
				var oldType = ((ApplicationState) Application).EventChosen.EventType;
				var oldCost = ((ApplicationState) Application).EventChosen.Cost;
				((ApplicationState) Application).EventChosen.EventType = EventTypeChosen;
				((ApplicationState) Application).EventChosen.Cost = EventCostInput.Text;

				try
				{
					await ((ApplicationState) Application).EventChosen.Update ();
					// This line is reached only when Update completed without throwing.
					AndroidService.NavigateUp (this, false);
				}
				catch
				{
					((ApplicationState) Application).EventChosen.EventType = oldType;
					((ApplicationState) Application).EventChosen.Cost = oldCost;
					Toast.MakeText(this, this.Resources.GetString(Resource.String.networkError),  ToastLength.Short).Show();
				}
			}
			else{
				Toast.MakeText(this, this.Resources.GetString(Resource.String.requiredFields),  ToastLength.Short).Show();
			}


		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// Back is consumed by returning true, so the base handling does not also run; the
			// screen leaves without saving.
			if (keyCode == Keycode.Back)
			{
				AndroidService.NavigateUp (this, false);
				return true;
			}

			return base.OnKeyDown(keyCode, e);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Any item, including Home/Up, navigates up without saving.
			AndroidService.NavigateUp (this, false);

			return base.OnOptionsItemSelected (item);
		}


		/// <summary>
		/// For example, tapping position 3 while FirstVisiblePosition is 0 turns every visible
		/// child to its off glyph, then gives the tapped view TypeGlyphsOn[3] and sets
		/// EventTypeChosen to EventTypes[3].
		/// </summary>
		void EventTypeClicked (object sender, AdapterView.ItemClickEventArgs args) {

			// ChildCount covers only the views the grid currently holds; child i shows the adapter
			// position FirstVisiblePosition + i.
			for (int i = 0; i < EventTypeGrid.ChildCount; i++)
			{
				(EventTypeGrid.GetChildAt(i) as ImageView).SetImageResource (TypeGlyphsOff [EventTypeGrid.FirstVisiblePosition + i]);
			}

			(args.View as ImageView).SetImageResource (TypeGlyphsOn[args.Position]);

			// Validate saves this EventTypeChosen, not the label text.
			EventTypeChosen = ((ApplicationState) Application).EventTypes [args.Position];
			EventTypeInput.Text = ((ApplicationState) Application).EventTypes [args.Position].Description().ToLower();
		}

		void DrawCostTable()
		{
			// The container is kept in a field because ClearCostSelection walks its children
			// later.
			EventCostContainer = FindViewById<LinearLayout>(Resource.Id.eventTypeCostContainer);

			// One cell is built per eventCost string, in array order. SelectCost compares against
			// entries 0 to 2 of the same array, so reordering the array changes which cell opens
			// which dialog.
			foreach (String c in this.Resources.GetStringArray(Resource.Array.eventCost))
			{
				//Draw items
				View CCell = LayoutInflater.Inflate (Resource.Layout.CostCell, EventCostContainer, false);
				TextView TCell = CCell.FindViewById<TextView> (Resource.Id.costText);
				TCell.Text = c;

				// Clearing every marker first leaves only the tapped cell colored. The marker is
				// set even if a dialog opened by SelectCost is later closed without saving.
				CCell.Click += delegate {
					ClearCostSelection();
					SelectCost(c);

					//Color
					ImageView UCell = CCell.FindViewById<ImageView>(Resource.Id.costSelected);
					UCell.SetImageResource(Resource.Drawable.Color);
				};

				//Append to layout
				EventCostContainer.AddView(CCell);
			}
		}

		void ClearCostSelection()
		{
			// Every child of the container is expected to be a CostCell with a costSelected view,
			// since each one is searched for that marker.
			for (int i = 0; i < EventCostContainer.ChildCount; i++)
			{
				View child = EventCostContainer.GetChildAt (i);
				ImageView marker = child.FindViewById<ImageView> (Resource.Id.costSelected);
				marker.SetImageResource(Resource.Drawable.ColorWhite);
			}
		}

		/// <summary>
		/// Matches c by string value against the first three eventCost entries. Entry 0 is copied
		/// straight into the cost text, entry 1 opens a single-value dialog and entry 2 a min/max
		/// dialog; any later entry changes nothing. The array is fetched again for each comparison.
		/// </summary>
		void SelectCost(String c)
		{
			if (c == this.Resources.GetStringArray (Resource.Array.eventCost)[0])
			{
				EventCostInput.Text = c;
			}
			else if (c == this.Resources.GetStringArray (Resource.Array.eventCost) [1]) {
				var FlatRate = new Dialog (this);
				FlatRate.SetContentView (Resource.Layout.PriceRangeFlatRate);
				FlatRate.SetTitle (this.Resources.GetString (Resource.String.eventCostFlatRateTitle));

				EditText cost = FlatRate.FindViewById<EditText> (Resource.Id.priceRangeFlateRateInput);
				Button Save = FlatRate.FindViewById<Button> (Resource.Id.priceRangeFlateRateSave);

				// The typed value is copied as it is, so an empty box clears the cost text.
				// Closing the dialog in any other way leaves the text unchanged.
				Save.Click += delegate {
					EventCostInput.Text = cost.Text;
					FlatRate.Dismiss ();
				};

				FlatRate.Show ();
			}
			else if (c == this.Resources.GetStringArray (Resource.Array.eventCost) [2]) {
				var Range = new Dialog (this);
				Range.SetContentView (Resource.Layout.CostRange);
				// The range dialog reuses the flat-rate title string.
				Range.SetTitle (this.Resources.GetString (Resource.String.eventCostFlatRateTitle));

				EditText min = Range.FindViewById<EditText> (Resource.Id.costRangeMin);
				EditText max = Range.FindViewById<EditText> (Resource.Id.costRangeMax);
				Button save = Range.FindViewById<Button> (Resource.Id.costRangeSave);

				save.Click += delegate {
					// The cost is stored as one string, for example min 10 and max 20 give "10 -
					// 20"; two empty boxes give no cost, and Validate then asks for required fields.
					EventCostInput.Text = string.IsNullOrEmpty (min.Text) && string.IsNullOrEmpty (max.Text) ? string.Empty : min.Text + " - " + max.Text;
					Range.Dismiss ();
				};

				Range.Show ();
			}
		}

		/// <summary>
		/// Inflates the same shared menu as the website screen and caches its items for
		/// OnPrepareOptionsMenu; those fields stay null until this runs.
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

			MessageSendAction.SetVisible (false);

			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnPrepareOptionsMenu (IMenu menu)
		{
			// The nine cached items are hidden on every prepare, so none of them shows on this
			// screen.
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
