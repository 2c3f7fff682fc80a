/*
 * Shows and edits the Person held in ApplicationState: picture, name and age, the identity,
 * looking-for and relationship labels, five short answers, a carousel of twelve tweet-style
 * questions, and up to 25 of that person's events. OnCreateView finds the views and starts the
 * event load, and OnViewCreated then fills the views from Person and wires the handlers. The edit
 * button flips EditModeOn, and leaving edit mode copies the text boxes back into Person. Each
 * dialog Save writes into the same shared Person, then calls UpdateUser, which awaits
 * Person.Update() and hides the loading overlay that the caller showed first.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using System.Collections.Generic;
using System.Globalization;
using Caldalor.Core;
using Android.Widget;
using Squareup.Picasso;
using System.Linq;


namespace Caldalor.Droid
{
	public class ProfileFragment : Fragment
	{
		/// <summary>
		/// Set by the two-argument constructor, or filled from Activity in OnCreateView. Every
		/// dialog, toast, intent and Picasso call uses it.
		/// </summary>
		Context context;

		//button
		ImageView ProfilePicture, BtnEdit, BtnPicture, BtnLocation, NextTweetButton, PrevTweetButton;
		//text
		TextView Name, Identity, LookingFor, RelationshipStatus;
		//textswitcher	
		TextSwitcher TweetQuestion, TweetAnswer;
		//short answers
		EditText[] ShortAnswers;
		//edittext
		EditText BuyMeA, TalkToMeAbout, NeverMention, MakeSureYouHave, IceBreaker, TweetAnswer1, TweetAnswer2;
		//layout
		LinearLayout EventsContainer, TweetIndicatorContainer;
		RelativeLayout PictureIndicatorContainer;

		//dialogs
		View  LocationDialog;
		/// <summary>
		/// Value picked in the relationship dialog. OpenRelationshipOptions resets it to NoAnswer,
		/// RelationshipStatusClick changes it, and RelationshipStatusSaved copies it into Person.
		/// </summary>
		RelationshipStatus RelationshipStatusChosen;
		/// <summary>
		/// Working set for the identity dialog. OpenIdentityOptions replaces it with a fresh copy
		/// of Person.SexualPreference, and IdentitySaved assigns it back.
		/// </summary>
		Dictionary<SexualPreference,bool> IdentityChosen;
		/// <summary>
		/// Working set for the looking-for dialog, handled like IdentityChosen through
		/// OpenLookingForOptions and LookingForSaved.
		/// </summary>
		Dictionary<lookingForOpt, bool> LookingForChosen;
		/// <summary>
		/// Spinner that cannot be cancelled. Each save path shows it first, and UpdateUser
		/// dismisses it once the update finishes or fails.
		/// </summary>
		ProgressDialog LoadingOverlay;

		/// <summary>
		/// True while the labels and text boxes accept input. ToggleEditMode inverts it, and
		/// NextTweet and PrevTweet read it to decide whether to save the current answer.
		/// </summary>
		bool EditModeOn;
		/// <summary>
		/// Index into TweetQuestions of the question on screen. NextTweet and PrevTweet keep it in
		/// 0 to 11 by wrapping.
		/// </summary>
		int TweetsPull;

		/// <summary>
		/// Passing true for editModeOn makes OnViewCreated open the fragment already in edit mode.
		/// </summary>
		public ProfileFragment (Context c, bool editModeOn)
		{
			this.EditModeOn = editModeOn;
			this.context = c;
			this.TweetsPull = 0;
		}

		/// <summary>
		/// Leaves EditModeOn false and TweetsPull at 0.
		/// </summary>
		public ProfileFragment ()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			View v = inflater.Inflate (Resource.Layout.ProfileView, container, false);
			// Android recreates a fragment through the parameterless constructor; its context is then the activity.
			context = context ?? Activity;

			this.ProfilePicture = v.FindViewById<ImageView> (Resource.Id.ProfilePicture);
			this.PictureIndicatorContainer = v.FindViewById<RelativeLayout> (Resource.Id.PictureIndicatorContainer);

			this.Name = v.FindViewById<TextView> (Resource.Id.Name);
			this.Identity =v.FindViewById<TextView> (Resource.Id.Identity);
			this.LookingFor = v.FindViewById<TextView> (Resource.Id.LookingFor);
			this.RelationshipStatus = v.FindViewById<TextView> (Resource.Id.RelationshipStatus);

			this.BtnEdit = v.FindViewById<ImageView> (Resource.Id.BtnEdit);
			this.BtnPicture = v.FindViewById<ImageView> (Resource.Id.BtnPicture);
			this.BtnLocation = v.FindViewById<ImageView> (Resource.Id.BtnLocation);

			this.PrevTweetButton = v.FindViewById<ImageView> (Resource.Id.PrevTweetButton);
			this.NextTweetButton = v.FindViewById<ImageView> (Resource.Id.NextTweetButton);

			this.TweetQuestion = v.FindViewById<TextSwitcher> (Resource.Id.TweetQuestion);
			this.TweetAnswer = v.FindViewById<TextSwitcher> (Resource.Id.TweetAnswer);
			this.TweetAnswer1 = v.FindViewById<EditText> (Resource.Id.TweetAnswer1);
			this.TweetAnswer2 = v.FindViewById<EditText> (Resource.Id.TweetAnswer2);

			this.EventsContainer = v.FindViewById<LinearLayout> (Resource.Id.EventsContainer);
			this.TweetIndicatorContainer = v.FindViewById<LinearLayout> (Resource.Id.TweetIndicatorContainer);

			this.BuyMeA = v.FindViewById<EditText> (Resource.Id.WhenIGoTo);
			this.TalkToMeAbout = v.FindViewById<EditText> (Resource.Id.WantToTalk);
			this.NeverMention = v.FindViewById<EditText> (Resource.Id.DuringSex);
			this.MakeSureYouHave = v.FindViewById<EditText> (Resource.Id.IfYouWantSex);
			this.IceBreaker = v.FindViewById<EditText> (Resource.Id.IfYouKnowMe);

			// Grouped so that ToggleEditMode can switch all five boxes between editable and
			// read-only in one loop.
			this.ShortAnswers = new EditText[] { BuyMeA, TalkToMeAbout, NeverMention, MakeSureYouHave, IceBreaker };

			LoadingOverlay = new ProgressDialog (context);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);
			LoadingOverlay.SetMessage(Resources.GetString(Resource.String.loading_string));
			LoadingOverlay.SetCancelable(false);

			// FetchEvents is async void, so the view is returned before events arrive. Rows are
			// added to EventsContainer later, on the UI thread.
			FetchEvents (inflater);

			// The Identity and LookingFor dialogs each work on a copy of these, made when the dialog
			// opens, so a tick reaches Person.SexualPreference or Person.LookingFor only on Save.
			this.IdentityChosen = ((ApplicationState)this.Activity.Application).Person.SexualPreference;
			this.LookingForChosen = ((ApplicationState)this.Activity.Application).Person.LookingFor;

			DrawPictureIndicators ();
			DrawTweetIndicators ();

			return v;
		}

		public override void OnViewCreated (View view, Bundle savedInstanceState)
		{
			base.OnViewCreated (view, savedInstanceState);
			// set picture
			if (((ApplicationState)this.Activity.Application).Person.PictureThumb != null) {
				ProfilePicture.SetImageBitmap (((ApplicationState)this.Activity.Application).ProfilePicture);
			} else if (((ApplicationState)this.Activity.Application).Person.Picture != null) {
				ProfilePicture.SetImageBitmap (((ApplicationState)this.Activity.Application).ProfilePicture);
			} else {
				ProfilePicture.SetImageResource (Resource.Drawable.ExampleMale);
			}

			Name.Text = ((ApplicationState)this.Activity.Application).Person.GetNameAgeString ();
			Identity.Text = UserHelpers.GetIdentityString (((ApplicationState)this.Activity.Application).Person);
			LookingFor.Text = UserHelpers.GetLookingForString (((ApplicationState)this.Activity.Application).Person);
			RelationshipStatus.Text = ((ApplicationState)this.Activity.Application).Person.RelationshipStatus.Description().ToLower();
			// The carousel starts on TweetQuestions[0], which matches TweetsPull starting at 0.
			TweetQuestion.SetText (((ApplicationState)this.Activity.Application).TweetQuestions [0].Description ());


			// This first answer is looked up under ProfileQuestionType.MyLife, not through
			// TweetQuestions[0]. Every later move reads the answer through SetTweetText.
			TweetAnswer.SetText (((ApplicationState)this.Activity.Application).Person.Profile.GetValueOrDefault (ProfileQuestionType.MyLife));
			TweetQuestion.AnimationCacheEnabled = true;
			TweetAnswer.AnimationCacheEnabled = true;
			// Both answer editors stay disabled until ToggleEditMode enters edit mode.
			TweetAnswer1.Enabled = false;
			TweetAnswer2.Enabled = false;

			// go through tweets
			NextTweetButton.Click += NextTweet;
			TweetAnswer1.EditorAction += HandleEditorAction;
			PrevTweetButton.Click += PrevTweet;
			TweetAnswer2.EditorAction += HandleEditorAction;

			// The short answers are shown lowercased. When edit mode is left, ToggleEditMode
			// stores the box text back exactly as it reads then.
			BuyMeA.Text = (((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe.GetValueOrDefault(WhenYouSeeMeType.BuyMe)).ToLower();
			TalkToMeAbout.Text = (((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe.GetValueOrDefault(WhenYouSeeMeType.TalkAbout)).ToLower() ;
			NeverMention.Text = (((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe.GetValueOrDefault(WhenYouSeeMeType.NeverSay)).ToLower();
			MakeSureYouHave.Text = (((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe.GetValueOrDefault(WhenYouSeeMeType.HaveThis)).ToLower() ;
			IceBreaker.Text = (((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe.GetValueOrDefault(WhenYouSeeMeType.IceBreaker)).ToLower();

			// EditModeOn is inverted here so that ToggleEditMode, which inverts it again, lands on
			// true and runs its enable branch. Starting in edit mode therefore shows no overlay
			// and triggers no save.
			if (EditModeOn) {
				BtnEdit.SetImageResource (Resource.Drawable.BtnEditOn);
				BtnEdit.Invalidate ();
				this.EditModeOn = !this.EditModeOn;
				ToggleEditMode ();
			}

			#region events

			BtnEdit.Click += (object sender, EventArgs e) => {
				ToggleEditMode ();

			};

			// Request code 0. OnActivityResult reloads the picture when this activity returns Ok.
			BtnPicture.Click += (object sender, EventArgs e) => {
				Intent intent = new Intent (context, typeof(EditProfilePicturesActivity));
				StartActivityForResult (intent, 0);
			};

			BtnLocation.Click += OpenLocationOptions;

			// PersonChosen is pointed at the fragment's own Person, so the lightbox shows this
			// profile.
			this.ProfilePicture.Click += (object sender, EventArgs e) => {
				((ApplicationState)this.Activity.Application).PersonChosen = ((ApplicationState)this.Activity.Application).Person;
				StartActivityForResult (new Intent (this.context, typeof(ProfileLightboxActivity)), 0);
			};

			RelationshipStatus.Click += (object sender, EventArgs e) => {
				OpenRelationshipOptions () ;
			};
			// The click handlers are attached now, but the labels stay disabled, and so ignore
			// taps, until edit mode enables them.
			RelationshipStatus.Enabled = false;


			Identity.Click += (object sender, EventArgs e) => {
				OpenIdentityOptions () ;
			};
			Identity.Enabled = false;

			LookingFor.Click += (object sender, EventArgs e) => {
				OpenLookingForOptions () ;
			};
			LookingFor.Enabled = false;


			// In edit mode, tapping the name first shows a warning. Only its positive button goes
			// on to the name-and-age editor.
			Name.Click += OpenAgeWarning;
			Name.Enabled = false;


			#endregion events

		}

		void OpenAgeWarning (object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(context);
			builder.SetIconAttribute(Android.Resource.Attribute.AlertDialogIcon);
			builder.SetTitle(Resource.String.age_warning_title);
			builder.SetMessage(Resource.String.age_warning_text);

			// The positive button calls OpenAgeEdit. The negative button calls the empty
			// CancelClicked, so the dialog simply closes.
			builder.SetPositiveButton(Resource.String.take_me_there, OpenAgeEdit);
			builder.SetNegativeButton(Resource.String.cancel, CancelClicked);
			builder.Create();
			builder.Show();
		}

		void OpenAgeEdit(object sender, DialogClickEventArgs e) {
			Intent intent = new Intent (context, typeof(EditNameAndAgeActivity));
			// Request code 777. OnActivityResult does not check the code, so this result is
			// handled the same way as the picture edits.
			StartActivityForResult (intent, 777);
		}

		/// <summary>
		/// The continuation builds myEvents and hands it to DrawEvents on the UI thread. If the
		/// events task faults, reading events.Result throws inside the continuation, and awaiting
		/// the continuation rethrows, so the outer catch shows the loading-error toast.
		/// </summary>
		private async void FetchEvents(LayoutInflater inflater) {

			//pull 25 events for EventsContainer
			var modifiers = new Kinvey.Core.KinveyModifiers<Attendee>();
			modifiers.Limit = 25;
			modifiers.Skip = 0;

			Dictionary<int,Event> myEvents = null;
			try { 
				await ((ApplicationState)this.Activity.Application).Person.Events (modifiers)
					.ContinueWith(events => {
						myEvents = new Dictionary<int, Event>();
						IEnumerable<Event> eventsOrdered = null;
						try{
						 // ToList forces the sort to run here, inside the try. If ordering by When
						 // throws for any entry, the unsorted result is used instead.
						 eventsOrdered = events.Result.OrderBy (evt => evt.When).ToList (); 
						}catch {
							System.Console.WriteLine("some event doens't exist anymore -- ordering not possible");
							eventsOrdered = events.Result;
						}
						// Keys run 0, 1, 2 … in list order. DrawEvents walks the dictionary's
						// Values and so depends on its enumeration order.
						int i =0;
						foreach(var evt in eventsOrdered) 
						{
							try{
								myEvents.Add(i++,evt);
							}catch {
								System.Console.WriteLine("some event doens't exist anymore");
							}

						}
						this.Activity.RunOnUiThread(() => {
							DrawEvents(myEvents, inflater);
						});
					});
			}catch(Exception e) {
				System.Console.WriteLine ("SHIT'S BROKEN: " + e);
				Toast.MakeText (context, context.Resources.GetString (Resource.String.loading_error), ToastLength.Long).Show ();
			}
		}

		/// <summary>
		/// Inflates one row per event into EventsContainer and never clears the container first.
		/// </summary>
		void DrawEvents(Dictionary<int,Event> events, LayoutInflater inflater) {

			//only 3 running colors
			int rowColor = 0;
			foreach (Event eventItem in events.Values) {

				View v = inflater.Inflate (Resource.Layout.ProfileEventButton, EventsContainer, false);
				TextView Day = v.FindViewById<TextView> (Resource.Id.Day);
				TextView Month = v.FindViewById<TextView> (Resource.Id.Month);
				ImageView EventIcon = v.FindViewById<ImageView> (Resource.Id.EventIcon);

				// Backgrounds cycle green, yellow, red. For example, five events get green,
				// yellow, red, green, yellow.
				switch(rowColor) {
				case 0:
					v.SetBackgroundColor (Resources.GetColor (Resource.Color.EventBackgroundProflieGreen));
					rowColor = rowColor+1;
					break;
				case 1:
					v.SetBackgroundColor (Resources.GetColor (Resource.Color.EventBackgroundProflieYellow));
					rowColor = rowColor+1;
					break;
				case 2:
					v.SetBackgroundColor (Resources.GetColor (Resource.Color.EventBackgroundProfileRed));
					rowColor = 0;
					break;
				}

				Day.Text = eventItem.When.Day.ToString ();
				// Shows the abbreviated English month using en-GB, whatever the device locale. An
				// event on 3 March shows "3" and "Mar".
				Month.Text = eventItem.When.ToString("MMM", new CultureInfo ("en-GB"));
				EventIcon.SetImageResource (ImageService.GetWhiteEventGlyph (eventItem.EventType));

				// The handler captures this row's event. On finger-up it stores the event as
				// EventChosen and opens EventProfileActivity.
				Event eventClick = eventItem;
				v.Touch += (object o, View.TouchEventArgs e) => {
					if(e.Event.Action == MotionEventActions.Up) {
						((ApplicationState)this.Activity.Application).EventChosen = eventClick;
						Intent intent = new Intent (context, typeof(EventProfileActivity));
						StartActivity (intent);
					}
				};

				EventsContainer.AddView (v);
			}

			EventsContainer.Invalidate ();
		}

		/// <summary>
		/// Awaits Person.Update(). On failure it shows a toast, and in both cases it dismisses
		/// LoadingOverlay. Callers show the overlay before calling this.
		/// </summary>
		private async void UpdateUser() {
			try {
				await ((ApplicationState)this.Activity.Application).Person.Update ();
			} catch (Exception) {
				Toast.MakeText (context, Resources.GetString(Resource.String.loading_error), ToastLength.Long).Show();
			}
			this.LoadingOverlay.Dismiss ();
		}

		/// <summary>
		/// The first branch makes the labels, short answers and tweet editors editable. The second
		/// branch locks them again, copies the five boxes into Person.WhenYouSeeMe, saves the
		/// current tweet answer, and then starts UpdateUser.
		/// </summary>
		void ToggleEditMode() {
			EditModeOn = !EditModeOn;

			if (EditModeOn) {
				BtnEdit.SetImageResource (Resource.Drawable.BtnEditOn);

				RelationshipStatus.Enabled = true;
				Identity.Enabled = true;
				LookingFor.Enabled = true;
				Name.Enabled = true;

				foreach (EditText editText in this.ShortAnswers) {
					editText.Clickable = true;
					editText.SetCursorVisible (true);
					editText.Focusable = true;
					editText.FocusableInTouchMode = true;
				}

				this.TweetAnswer1.Enabled = true;
				this.TweetAnswer2.Enabled = true;


			} else {
				// Shown here because UpdateUser, at the end of this branch, dismisses it.
				this.LoadingOverlay.Show ();
				BtnEdit.SetImageResource (Resource.Drawable.BtnEdit);
				RelationshipStatus.Enabled = false;
				Identity.Enabled = false;
				LookingFor.Enabled = false;
				Name.Enabled = false;

				foreach (EditText editText in this.ShortAnswers) {
					editText.Clickable = false;
					editText.SetCursorVisible (false);
					editText.Focusable = false;
					editText.FocusableInTouchMode = false;
				}

				this.TweetAnswer1.Enabled = false;
				this.TweetAnswer2.Enabled = false;
				((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe [WhenYouSeeMeType.BuyMe] = BuyMeA.Text;
				((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe [WhenYouSeeMeType.HaveThis] = MakeSureYouHave.Text;
				((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe [WhenYouSeeMeType.IceBreaker] = IceBreaker.Text;
				((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe [WhenYouSeeMeType.NeverSay] = NeverMention.Text;
				((ApplicationState)this.Activity.Application).Person.WhenYouSeeMe [WhenYouSeeMeType.TalkAbout] = TalkToMeAbout.Text;
				// Called with null arguments to save the tweet answer currently shown, before
				// UpdateUser sends Person.
				HandleEditorAction (null, null);
				UpdateUser ();
			}
			BtnEdit.Invalidate ();
		}

		/// <summary>
		/// Nothing is drawn for zero or one valid picture. For two or more, each dot is 30×30 with
		/// its left margin at i*40, so the third dot sits at 80. Only the first dot uses DotActive.
		/// </summary>
		void DrawPictureIndicators() {

			int numberOfPictures = ((ApplicationState)this.Activity.Application).Person.GetValidPicList ().Count;

			if (numberOfPictures > 1) {

				for (int i = 0; i <((ApplicationState)this.Activity.Application).Person.GetValidPicList ().Count; i++) {
					RelativeLayout.LayoutParams llp = new RelativeLayout.LayoutParams(PictureIndicatorContainer.LayoutParameters);
					llp.AddRule(LayoutRules.AlignParentLeft);

					llp.LeftMargin =i*40;
					llp.Height = 30;
					llp.Width = 30;
					View v = new View (context);
					v.LayoutParameters = llp;
					if (i != 0) {
						v.Background = Resources.GetDrawable (Resource.Drawable.DotInactive);
					} else {
						v.Background = Resources.GetDrawable (Resource.Drawable.DotActive);
					}

					PictureIndicatorContainer.AddView (v);
				}

			}
		}

		/// <summary>
		/// Rebuilds the row from scratch each time. ImageService supplies 12 indicators for the
		/// current TweetsPull, and each gets weight 1 so they share the width evenly.
		/// </summary>
		void DrawTweetIndicators(){
			TweetIndicatorContainer.RemoveAllViews ();

			int i = 0;
			foreach (ImageView iv in  ImageService.DrawTweetIndicators (context, TweetsPull, 12)) {
				LinearLayout.LayoutParams llp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent, 1.0f);
				// The indicator for the question on screen gets a top margin of -6, which lifts it
				// above the others.
				if (i == TweetsPull) {
					llp.TopMargin = -6;
				}
				i++;
				TweetIndicatorContainer.AddView (iv, llp);
			}

		}

		/// <summary>
		/// In edit mode, the answer on screen is written to Person.Profile before TweetsPull moves.
		/// Index 11 wraps to 0.
		/// </summary>
		void NextTweet(object o, EventArgs e) {
			if (EditModeOn) {
				HandleEditorAction (null, null);
			}
			TweetAnswer.SetOutAnimation (context, Android.Resource.Animation.SlideOutRight);
			TweetQuestion.SetOutAnimation (context, Android.Resource.Animation.SlideOutRight);
			TweetAnswer.SetInAnimation (context, Android.Resource.Animation.SlideInLeft);
			TweetQuestion.SetInAnimation (context, Android.Resource.Animation.SlideInLeft);


			if (TweetsPull == 11) {
				TweetsPull = 0;
			} else {
			 TweetsPull++;
			}
			SetTweetText ();
		}

		/// <summary>
		/// Uses the same animations as NextTweet. Index 0 wraps to 11.
		/// </summary>
		void PrevTweet(object o, EventArgs e) {
			if (EditModeOn) {
				HandleEditorAction (null, null);
			}
			TweetAnswer.SetOutAnimation (context, Android.Resource.Animation.SlideOutRight);
			TweetQuestion.SetOutAnimation (context, Android.Resource.Animation.SlideOutRight);
			TweetAnswer.SetInAnimation (context, Android.Resource.Animation.SlideInLeft);
			TweetQuestion.SetInAnimation (context, Android.Resource.Animation.SlideInLeft);

			if (TweetsPull == 0) {
				TweetsPull = 11;
			} else {
				TweetsPull--;
			}
			SetTweetText ();
		}

		/// <summary>
		/// Runs both as the EditorAction handler of TweetAnswer1 and TweetAnswer2, and directly
		/// with null arguments from ToggleEditMode, NextTweet and PrevTweet. When e is null, the
		/// Handled flag is not touched.
		/// </summary>
		void HandleEditorAction (object sender, TextView.EditorActionEventArgs e)
		{
			if (e != null) {
				e.Handled = false;
			}

			try {
				// The answer is written only when the stored value is not the empty-question
				// placeholder text; a prompt with no stored entry yet reads as no answer. A
				// non-EditText current view throws, and the catch skips the write silently.
				if (((ApplicationState)this.Activity.Application).Person.Profile.GetValueOrDefault (((ApplicationState)this.Activity.Application).TweetQuestions [TweetsPull]) != Resources.GetString (Resource.String.profile_tweet_empty_question)) {
					((ApplicationState)this.Activity.Application).Person.Profile [((ApplicationState)this.Activity.Application).TweetQuestions [TweetsPull]] = ((EditText)TweetAnswer.CurrentView).Text;
				}
			} catch {
			}

			if (e != null) {
				// Marking the event handled stops the editor's default action from running.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Must run after TweetsPull changes. A missing or empty answer is shown as an empty
		/// string.
		/// </summary>
		void SetTweetText() {
			DrawTweetIndicators ();
			TweetQuestion.SetText(((ApplicationState)this.Activity.Application).TweetQuestions [TweetsPull].Description ());
			if (!String.IsNullOrEmpty (((ApplicationState)this.Activity.Application).Person.Profile.GetValueOrDefault (((ApplicationState)this.Activity.Application).TweetQuestions [TweetsPull]))) {
				TweetAnswer.SetText (((ApplicationState)this.Activity.Application).Person.Profile.GetValueOrDefault (((ApplicationState)this.Activity.Application).TweetQuestions [TweetsPull]));
			} else {
				TweetAnswer.SetText (String.Empty);
			}
		}

		void OpenIdentityOptions() {
			// The dialog edits this copy, so Cancel leaves Person.SexualPreference as it was.
			this.IdentityChosen = new Dictionary<SexualPreference, bool> (((ApplicationState)this.Activity.Application).Person.SexualPreference);

			// The array is sized by the full dictionary, but the NoPreference entry is skipped when
			// filling it. Its last slot therefore stays false. The dictionary's enumeration order,
			// minus NoPreference, must line up with sexuality_options_array. Otherwise the wrong
			// boxes show as ticked.
			var checkedArray = new bool[IdentityChosen.Count];
			var i = 0;
			foreach(var ipair in ((ApplicationState)this.Activity.Application).Person.SexualPreference) {
				if (ipair.Key != SexualPreference.NoPreference) {
					checkedArray[i++] = ipair.Value;
				}
			}


			AlertDialog.Builder builder = new AlertDialog.Builder (context);
			builder.SetTitle (Resources.GetString (Resource.String.identity_choice_title));

			// Each tick goes to IdentityClick. Save calls IdentitySaved, and Cancel only closes
			// the dialog.
			builder.SetMultiChoiceItems (Resource.Array.sexuality_options_array, checkedArray, IdentityClick);
			builder.SetPositiveButton (Resource.String.save_button, IdentitySaved);
			builder.SetNegativeButton (Resource.String.cancel, CancelClicked);
			builder.Show ();
		}
			
		/// <summary>
		/// Assigns the working dictionary to Person and redraws the label. It then rebuilds
		/// SexualPreferenceQuery from every key set to true, in the dictionary's enumeration order,
		/// before sending the update.
		/// </summary>
		void IdentitySaved(object sender, DialogClickEventArgs e) {

			((ApplicationState)this.Activity.Application).Person.SexualPreference = IdentityChosen;
			Identity.Text = UserHelpers.GetIdentityString (((ApplicationState)this.Activity.Application).Person);
			List<SexualPreference>sexualPreferenceQuery = new List<SexualPreference>();
			foreach (KeyValuePair<SexualPreference, bool> ipair in IdentityChosen) {
				if (ipair.Value) {
					sexualPreferenceQuery.Add (ipair.Key);
				}
			}

			((ApplicationState)this.Activity.Application).Person.SexualPreferenceQuery = sexualPreferenceQuery.ToArray<SexualPreference> ();


			LoadingOverlay.Show();
			UpdateUser ();
		}

		/// <summary>
		/// Maps dialog positions 0 to 13 to identity values. For example, ticking position 2 sets
		/// Trans to true. Other positions are ignored. The indexer adds a key when the copy lacks
		/// it.
		/// </summary>
		void IdentityClick(object sender, DialogMultiChoiceClickEventArgs e) {
			bool chosen = false;
			if (e.IsChecked) {
				chosen = true;
			}

			switch (e.Which) {
			case 0:
				IdentityChosen[SexualPreference.Lesbian] = chosen;
				break;
			case 1:
				IdentityChosen[SexualPreference.Bisexual] = chosen;
				break;
			case 2:
				IdentityChosen[SexualPreference.Trans] = chosen;
				break;
			case 3:
				IdentityChosen[SexualPreference.Transman] = chosen;
				break;
			case 4:
				IdentityChosen[SexualPreference.Transwoman] = chosen;
				break;
			case 5:
				IdentityChosen[SexualPreference.Queer] = chosen;
				break;
			case 6:
				IdentityChosen[SexualPreference.Questioning] = chosen;
				break;
			case 7:
				IdentityChosen[SexualPreference.Intersex] = chosen;
				break;
			case 8:
				IdentityChosen[SexualPreference.GenderQueer] = chosen;
				break;
			case 9:
				IdentityChosen[SexualPreference.Pansexual] = chosen;
				break;
			case 10:
				IdentityChosen[SexualPreference.Asexual] = chosen;
				break;
			case 11:
				IdentityChosen[SexualPreference.Polyamorous] = chosen;
				break;
			case 12:
				IdentityChosen[SexualPreference.Other] = chosen;
				break;
			case 13:
				IdentityChosen[SexualPreference.NoAnswer] = chosen;
				break;
			default:
				break;
			}
		}

		void OpenLookingForOptions() {
			this.LookingForChosen = new Dictionary<lookingForOpt, bool> (((ApplicationState)this.Activity.Application).Person.LookingFor);
			// Unlike the identity dialog, every entry is copied. The enumeration order of
			// Person.LookingFor must match looking_for_options_array position by position.
			var checkedArray = new bool[LookingForChosen.Count];
			var i = 0;
			foreach (KeyValuePair<lookingForOpt, bool> ipair in ((ApplicationState)this.Activity.Application).Person.LookingFor) {
				checkedArray[i++] = ipair.Value;
			}

			AlertDialog.Builder builder = new AlertDialog.Builder (context);
			builder.SetTitle (Resources.GetString (Resource.String.search_profile_tab_looking_for));

			builder.SetMultiChoiceItems (Resource.Array.looking_for_options_array, checkedArray, LookingForClick);
			builder.SetPositiveButton (Resource.String.save_button, LookingForSaved);
			builder.SetNegativeButton (Resource.String.cancel, CancelClicked);
			builder.Show ();
		}

		/// <summary>
		/// Works like IdentitySaved: it stores the copy, redraws the label, rebuilds
		/// LookingForQuery from the true keys, then shows the overlay and updates.
		/// </summary>
		void LookingForSaved(object sender, DialogClickEventArgs e) {
			((ApplicationState)this.Activity.Application).Person.LookingFor = LookingForChosen;
			LookingFor.Text = UserHelpers.GetLookingForString (((ApplicationState)this.Activity.Application).Person);
			List<lookingForOpt>lookingForQuery = new List<lookingForOpt>();
			foreach (KeyValuePair<lookingForOpt, bool> item in LookingForChosen) {
				if (item.Value) {
					lookingForQuery.Add (item.Key);
				}
			}

			((ApplicationState)this.Activity.Application).Person.LookingForQuery = lookingForQuery.ToArray<lookingForOpt> ();
			LoadingOverlay.Show();
			UpdateUser ();
		}

		/// <summary>
		/// Only positions 0 to 3 are mapped. Any other position leaves LookingForChosen unchanged.
		/// </summary>
		void LookingForClick(object sender, DialogMultiChoiceClickEventArgs e) {
			bool chosen = false;
			if (e.IsChecked) {
				chosen = true;
			}

			switch (e.Which) {
			case 0:
				LookingForChosen[lookingForOpt.Friendship] = chosen;
				break;
			case 1:
				LookingForChosen[lookingForOpt.Dating] = chosen;
				break;
			case 2:
				LookingForChosen[lookingForOpt.doubleDating] = chosen;
				break;
			case 3:
				LookingForChosen[lookingForOpt.hookups] = chosen;
				break;
			default:
				break;
			}
		}

		void OpenRelationshipOptions() {
			AlertDialog.Builder builder = new AlertDialog.Builder (context);
			builder.SetTitle (Resources.GetString (Resource.String.profile_editing_relationship_button));

			// Item 0 is always shown as preselected, whatever the current status is, and is what
			// Save stores until another item is tapped.
			RelationshipStatusChosen = Core.RelationshipStatus.NoAnswer;
			builder.SetSingleChoiceItems(Resource.Array.relationship_status_array, 0, RelationshipStatusClick);
			builder.SetPositiveButton (Resource.String.save_button, RelationshipStatusSaved);
			builder.SetNegativeButton (Resource.String.cancel, CancelClicked);
			builder.Show ();
		}

		/// <summary>
		/// Shows Description() of the stored value on the label as returned, without lowercasing
		/// it.
		/// </summary>
		void RelationshipStatusSaved(object sender, DialogClickEventArgs e) {

			((ApplicationState)this.Activity.Application).Person.RelationshipStatus = RelationshipStatusChosen;
			RelationshipStatus.Text = RelationshipStatusChosen.Description();

			LoadingOverlay.Show();
			UpdateUser ();
		}

		void RelationshipStatusClick(object sender, DialogClickEventArgs e) {
			// The indices match the positions in relationship_status_array. Pressing Save without a
			// click stores item 0, which the dialog opened on.
			switch (e.Which) {
			case 0:
				RelationshipStatusChosen = Core.RelationshipStatus.NoAnswer;	
				break;
			case 1:
				RelationshipStatusChosen = Core.RelationshipStatus.Single;
				break;
			case 2:
				RelationshipStatusChosen = Core.RelationshipStatus.Relationship;
				break;
			case 3:
				RelationshipStatusChosen = Core.RelationshipStatus.Complicated;
				break;
			case 4:
				RelationshipStatusChosen = Core.RelationshipStatus.Poly;
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// The inflated view is kept in LocationDialog so that LocSettingsSaved can read its boxes
		/// later. Each open replaces it. Boxes are pre-ticked only for true flags, and the ZIP
		/// field is filled only when Person.Zip is not null.
		/// </summary>
		void OpenLocationOptions(object sender, EventArgs eventArgs) {
			var layoutInflater = LayoutInflater.From (context);
			LocationDialog = layoutInflater.Inflate (Resource.Layout.LocationOptions, null);

			var useLocation = LocationDialog.FindViewById<CheckBox> (Resource.Id.UseLocation);
			var hideLocation = LocationDialog.FindViewById<CheckBox> (Resource.Id.HideLocation);
			var zip = LocationDialog.FindViewById<EditText> (Resource.Id.ZIP);

			if (((ApplicationState)this.Activity.Application).Person.useLocation) {
				useLocation.Checked = true;
			}

			if (((ApplicationState)this.Activity.Application).Person.HideLoc) {
				hideLocation.Checked = true;
			}

			if (((ApplicationState)this.Activity.Application).Person.Zip != null) {
				zip.Text = ((ApplicationState)this.Activity.Application).Person.Zip;
			}

			AlertDialog.Builder builder = new AlertDialog.Builder (context, 2);
			builder.SetTitle (Resources.GetString(Resource.String.location_options_title));
			builder.SetView (LocationDialog);
			builder.SetPositiveButton (Resource.String.save_button, LocSettingsSaved);
			builder.SetNegativeButton (Resource.String.cancel, CancelClicked);
			builder.Create ();
			builder.Show ();
		}

		/// <summary>
		/// Reads the dialog most recently opened by OpenLocationOptions. The ZIP text is stored as
		/// typed, even when empty.
		/// </summary>
		void LocSettingsSaved(object sender, DialogClickEventArgs e) {
			this.LoadingOverlay.Show ();

			var useLocation = LocationDialog.FindViewById<CheckBox> (Resource.Id.UseLocation);
			var hideLocation = LocationDialog.FindViewById<CheckBox> (Resource.Id.HideLocation);
			var zip = LocationDialog.FindViewById<EditText> (Resource.Id.ZIP);

			if (useLocation.Checked) {
				((ApplicationState)this.Activity.Application).Person.useLocation = true; 
			} else {
				((ApplicationState)this.Activity.Application).Person.useLocation = false; 
			}

			if (hideLocation.Checked) {
				((ApplicationState)this.Activity.Application).Person.HideLoc = true; 
			} else {
				((ApplicationState)this.Activity.Application).Person.HideLoc = false; 
			}

			((ApplicationState)this.Activity.Application).Person.Zip = zip.Text;
			UpdateUser ();
		}

		/// <summary>
		/// Shared negative-button handler for every dialog here. The AlertDialog closes itself, so
		/// nothing else is needed.
		/// </summary>
		void CancelClicked(object sender, DialogClickEventArgs e)
		{
		}

		public override void OnLowMemory ()
		{
			base.OnLowMemory ();
			Console.WriteLine ("LOW MEM PROFILE FRAG");

		}

		/// <summary>
		/// Any request code that returns Ok reloads the picture, using Picasso with Person's
		/// default picture. When there is no default, the ExampleMale placeholder is shown. Other
		/// result codes leave the view unchanged.
		/// </summary>
		public override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			if (resultCode == Result.Ok) {
				if (!String.IsNullOrEmpty (((ApplicationState)this.Activity.Application).Person.GetDefaultPic(false))) {
					Picasso.With(context).Load(((ApplicationState)this.Activity.Application).Person.GetDefaultPic(false)).Into(ProfilePicture);
				} else {
					ProfilePicture.SetImageResource (Resource.Drawable.ExampleMale);
				}
			}
		}

	}
}
