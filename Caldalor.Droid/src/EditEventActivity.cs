/*
 * Shows and edits the event held in the application state's EventChosen. OnCreate binds the views
 * and fills them from the event, then loads the attendee list and the photo strip in the
 * background. The edit button turns on clickable fields that open separate editor activities;
 * leaving edit mode saves the event with Update and restarts this activity so its views are
 * rebuilt. A photo is added by taking or picking an image, cropping it (request 666) and uploading
 * the cropped TempPhoto as PNG, whose id is appended to the event's Pictures before saving.
 * Deleting destroys each attendee, archives and saves the event, then navigates up.
 */
using System;
using Android.OS;
using Android.App;
using Android.Widget;
using Android.Content;
using System.Collections.Generic;
using Caldalor.Core;
using Android.Graphics;
using Android.Support.V13.App;
using Android.Media;
using System.Globalization;
using Android.Content.PM;

using Kinvey.Core;
using Android.Views;
using UrlImageViewHelper;
using Squareup.Picasso;
using Android.Database;
using Java.IO;
using System.Threading;
using System.IO;
using Android.Util;
using Android.Provider;
using System.Runtime.CompilerServices;

namespace Caldalor.Droid
{
	/// <summary>
	/// Locked to portrait; the metadata names DrawerMenuActivity as the parent for up navigation.
	/// </summary>
	[Activity (Label = "Event Profile", ScreenOrientation = ScreenOrientation.Portrait, Icon = "@drawable/events")]
	[MetaData("android.support.PARENT_ACTIVITY", Value="caldalor.droid.DrawerMenuActivity")]
	public class EditEventActivity : Activity
	{
		/// <summary>
		/// One non-cancelable spinner dialog shared by deleting, saving edits and uploading a
		/// photo; each of those paths dismisses it on success and on failure.
		/// </summary>
		private ProgressDialog LoadingOverlay;

		TextView Weekday, Hours, Month, Day, EventTitle, Location, Description,
				 ShowMore, AttendingCount, Cost, AgeRestriction, Website;
		ImageView TypeGlyph, EditButton, DirectionsGlyph, MessageGlyph;
		LinearLayout AttendingContainer, PhotoContainer;
		RelativeLayout TimeContainer;
		/// <summary>
		/// True while the full description is shown; flipped by the ShowMore touch handler and
		/// reset to false at the end of PopulateEventInfo.
		/// </summary>
		private bool DescriptionExpanded;
		/// <summary>
		/// While true, the editable views are clickable and OpenWebsite does nothing, so a Website
		/// tap only opens the goodies editor.
		/// </summary>
		private bool EditModeIsOn;
		private ProgressBar AttendeeProgressBar;
		private AlertDialog DeleteEventDialog;
		/// <summary>
		/// Image path handed to the crop activity, set from the camera file or from the gallery
		/// lookup.
		/// </summary>
		private string PicturePath;
		/// <summary>
		/// Set by a photo's click handler just before OpenLightbox reads it.
		/// </summary>
		private string LightBoxPhotoUrl;

		//Actionbar items
		private IMenuItem PeopleFavoritesAction, PeopleFilterAction, EventFilterAction, EventAgendaAction;
		/// <summary>
		/// Filled in OnCreateOptionsMenu; OnPrepareOptionsMenu uses them, so they must be set there
		/// first.
		/// </summary>
		private IMenuItem EventCreateAction, AgendaEventAction, MessageSendAction, PeopleToggleAction;
		private IMenuItem EventToggleAction,FavoritesPeopleAction;

		/// <summary>
		/// Views are bound before PopulateEventInfo uses them, and the attendee spinner is added
		/// before FetchAttendees because both of its outcomes remove that spinner.
		/// </summary>
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.EventProfileView);

			LoadingOverlay = new ProgressDialog (this);
			LoadingOverlay.Indeterminate = true;
			LoadingOverlay.SetProgressStyle( ProgressDialogStyle.Spinner );
			LoadingOverlay.SetCancelable(false);
			ActionBar.SetBackgroundDrawable(((ApplicationState)Application).ActionBarBackground);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);

			TimeContainer	= FindViewById<RelativeLayout>(Resource.Id.DateAndTimeContainer);
			Weekday			= FindViewById<TextView>(Resource.Id.WeekdayLabel);
			Hours			= FindViewById<TextView>(Resource.Id.HoursLabel);
			Month			= FindViewById<TextView>(Resource.Id.MonthLabel);
			Day				= FindViewById<TextView>(Resource.Id.DayLabel);
			EventTitle		= FindViewById<TextView>(Resource.Id.EventTitle);
			Location		= FindViewById<TextView>(Resource.Id.EventLocation);
			TypeGlyph		= FindViewById<ImageView>(Resource.Id.EventTypeImage);
			EditButton		= FindViewById<ImageView>(Resource.Id.EditButton);
			Description		= FindViewById<TextView>(Resource.Id.EventDescription);
			ShowMore		= FindViewById<TextView>(Resource.Id.EventShowMoreButton);
			Cost			= FindViewById<TextView>(Resource.Id.EventCostLabel);
			AgeRestriction	= FindViewById<TextView>(Resource.Id.EventAgeRestrictionLabel);
			Website			= FindViewById<TextView>(Resource.Id.EventWebsiteLabel);
			AttendingCount 	= FindViewById<TextView>(Resource.Id.AttendingCount);
			AttendingContainer = FindViewById<LinearLayout>(Resource.Id.AttendingContainer);
			PhotoContainer = FindViewById<LinearLayout>(Resource.Id.PhotoContainer);
			DirectionsGlyph = FindViewById<ImageView>(Resource.Id.DirectionsGlyph);
			MessageGlyph    = FindViewById<ImageView>(Resource.Id.MessageGlyph);
			var DeleteEventButton = FindViewById<Button>(Resource.Id.DeleteEventButton);

			// PopulateEventInfo also makes the editable views non-clickable, matching this
			// starting view mode.
			EditModeIsOn = false;

			EditButton.Click += ToggleEditMode;
			DirectionsGlyph.Click += (sender, e) => 
			{
				// Queries a map app by location name, with every space in the URI replaced by "+":
				// location "Main Hall" gives "geo:0,0?q=Main+Hall".
				var geoUri = Android.Net.Uri.Parse(string.Format("geo:0,0?q={0}", ((ApplicationState)Application).EventChosen.LocationName).Replace(" ", "+"));
				var mapIntent = new Intent(Intent.ActionView, geoUri);
				StartActivity(mapIntent);
			};
			MessageGlyph.Click += OpenMessage;
			DeleteEventButton.Click += PromptDelete;

			PopulateEventInfo();

			// Shown in the attendee list until DrawAttendees or the fetch failure path removes it.
			AttendeeProgressBar = new ProgressBar (this);
			AttendeeProgressBar.Indeterminate = true;

			AttendingContainer.AddView (AttendeeProgressBar);
			FetchAttendees ();

			DrawPhotos ();
		}

		/// <summary>
		/// Pushes this activity on ParentActivityStack, then opens the composer with MESSAGE_TO set
		/// to EVENT_ATTENDEES.
		/// </summary>
		void OpenMessage (object sender, EventArgs e)
		{
			((ApplicationState)Application).ParentActivityStack.Push(this);
			var intent = new Intent(this, typeof(ComposeMessageActivity));
			intent.PutExtra ("MESSAGE_TO", "EVENT_ATTENDEES");
			StartActivity(intent);
		}

		private void PromptDelete(object sender, EventArgs e)
		{
			// Kept in a field so DeleteEvent and DoNothing can dismiss it.
			DeleteEventDialog = new AlertDialog.Builder (this)
				.SetTitle (Resource.String.confirm_delete_event)
				.SetMessage (Resource.String.message_confirm_delete_event)
				.SetPositiveButton (Resource.String.action_delete, DeleteEvent)
				.SetNegativeButton (Resource.String.action_cancel, DoNothing)
				.SetIcon (Android.Resource.Drawable.IcDialogAlert)
				.Show ();
		}

		private void DeleteEvent(object o, EventArgs e)
		{
			// Runs on a thread-pool thread, so every UI change goes through RunOnUiThread.
			System.Threading.ThreadPool.QueueUserWorkItem (async x =>
			{
				RunOnUiThread(()=> {
					DeleteEventDialog.Dismiss();
					LoadingOverlay.SetMessage(Resources.GetString(Resource.String.updating_text));
					LoadingOverlay.Show();
				});

				try
				{
					foreach(var Attendee in await ((ApplicationState)Application).EventChosen.Attendees(null))
					{
						try
						{
							// Each attendee's Destroy failure is swallowed, so one failure does
							// not stop the rest or the archive step.
							await Attendee.Destroy();
						}
						catch
						{
						}
					}	

					((ApplicationState)Application).EventChosen.Archive();
					// Archive is followed by Update to save the event; a failure here or while
					// fetching attendees reaches the outer catch, which toasts and stays on this
					// screen.
					await ((ApplicationState)Application).EventChosen.Update();

					RunOnUiThread(() => 
					{
						LoadingOverlay.Dismiss();
						AndroidService.NavigateUp(this, false);
					});
				}
				catch
				{
					RunOnUiThread(() => 
					{
						LoadingOverlay.Dismiss();
						Toast.MakeText(this, Resources.GetString(Resource.String.error_message), ToastLength.Long).Show();
					});
				}
			});
		}

		private void DoNothing(object o, EventArgs e)
		{
			DeleteEventDialog.Dismiss();
		}

		/// <summary>
		/// Fills every label from EventChosen and wires the edit handlers; runs once per activity
		/// instance.
		/// </summary>
		private void PopulateEventInfo() {
			Weekday.Text = ((ApplicationState)Application).EventChosen.When.DayOfWeek.ToString();
			// Whole hours leave out minutes: 19:00 shows "7pm" and 19:30 shows "7:30pm", both
			// lowercased.
			if (((ApplicationState)Application).EventChosen.When.Minute == 0) {
				Hours.Text = ((ApplicationState)Application).EventChosen.When.ToString("htt").ToLower();
			} else {
				Hours.Text = ((ApplicationState)Application).EventChosen.When.ToString("h:mmtt").ToLower();
			}
			Hours.Text += " - ";
			// The end is When plus Duration minutes, formatted the same way: 19:30 with 90 gives
			// "7:30pm - 9pm". A Duration of 0 shows "7:30pm - ?".
			if (((ApplicationState)Application).EventChosen.Duration != 0) {
				if (((ApplicationState)Application).EventChosen.When.AddMinutes (((ApplicationState)Application).EventChosen.Duration).Minute == 0) {
					Hours.Text += ((ApplicationState)Application).EventChosen.When.AddMinutes (((ApplicationState)Application).EventChosen.Duration).ToString ("htt").ToLower ();
				} else {
					Hours.Text += ((ApplicationState)Application).EventChosen.When.AddMinutes (((ApplicationState)Application).EventChosen.Duration).ToString ("h:mmtt").ToLower ();
				}	
			} else {
				Hours.Text += "?";
			}
			
			// Month abbreviation uses the en-GB culture, so it reads in English whatever the
			// device locale; the day is the unpadded day number.
			Month.Text 	 = ((ApplicationState)Application).EventChosen.When.ToString ("MMM", new CultureInfo("en-GB"));
			Day.Text 	 = ((ApplicationState)Application).EventChosen.When.Day.ToString ();
			EventTitle.Text = ((ApplicationState)Application).EventChosen.Title;
			Location.Text = ((ApplicationState)Application).EventChosen.LocationName;
			TypeGlyph.SetImageResource (ImageService.GetWhiteEventGlyph (((ApplicationState)Application).EventChosen.EventType));

			// Descriptions of more than 140 characters are cut to the first 140 plus "..."; shorter
			// or null ones show as is and hide the show more text.
			if (((ApplicationState)Application).EventChosen.Description != null && ((ApplicationState)Application).EventChosen.Description.Length > 140){
				Description.Text = ((ApplicationState)Application).EventChosen.Description.Remove(140)+"...";
				// Only the Up action toggles, so one tap flips once between the cut and full text;
				// the handler exists only for descriptions over 140 characters.
				ShowMore.Touch += (sender, e) => {
					if (e.Event.Action == MotionEventActions.Up) {
						if (DescriptionExpanded) { 
							Description.Text = ((ApplicationState)Application).EventChosen.Description.Remove(140)+"...";
							ShowMore.Text = this.Resources.GetString( Resource.String.show_more ); 
						} else { 
							Description.Text = ((ApplicationState)Application).EventChosen.Description; 
							ShowMore.Text = this.Resources.GetString( Resource.String.show_less );
						}
						DescriptionExpanded = !DescriptionExpanded;
						return;
					}
				};
			} else {
				Description.Text = ((ApplicationState)Application).EventChosen.Description;
				ShowMore.Text = string.Empty;
			}

			// With no website the label keeps its layout text and gets no browser handler.
			if (!string.IsNullOrEmpty (((ApplicationState)Application).EventChosen.Website)) {
				Website.Text = ((ApplicationState)Application).EventChosen.Website;
				Website.Click += OpenWebsite;
			}

			Cost.Text = ((ApplicationState)Application).EventChosen.Cost;
			AgeRestriction.Text = ((ApplicationState)Application).EventChosen.Restriction.Description ();

			// Each editor handler is attached once here. Subscribing to Click makes an Android
			// view clickable, so the views are set back to non-clickable afterwards to stay inert
			// until ToggleEditMode enables them.
			TimeContainer.Click  += EditTime;
			EventTitle.Click	 += EditName;
			// A tap on the description opens the same name editor as the title.
			Description.Click	 += EditName;
			Location.Click		+= EditLocation;
			TypeGlyph.Click		+= EditType;

			TimeContainer.Clickable = false;
			EventTitle.Clickable = false;
			Description.Clickable = false;
			Location.Clickable = false;
			TypeGlyph.Clickable = false;

			// Shows the stored count as "(N)" after the label text; DrawAttendees later recounts
			// Attendee_Count but does not change this label.
			AttendingCount.Text = Resources.GetString (Resource.String.who_is_attending) + " (" + ((ApplicationState)Application).EventChosen.Attendee_Count + ")";

			DescriptionExpanded = false;

		}

		private void OpenWebsite (object sender, EventArgs e)
		{
			if (!EditModeIsOn)
			{
				Android.Net.Uri uri;
				if (!Website.Text.StartsWith ("http://") && !Website.Text.StartsWith ("https://"))
				{
					uri = Android.Net.Uri.Parse ("http://" + Website.Text);
				} else {
					uri = Android.Net.Uri.Parse (Website.Text);
				}
				
				var intent = new Intent (Intent.ActionView, uri);
				StartActivity (intent);
			}
		}

		/// <summary>
		/// Entering edit mode only changes the UI. Leaving it saves EventChosen and, on success,
		/// restarts the activity.
		/// </summary>
		private async void ToggleEditMode (object sender, EventArgs e)
		{
			EditModeIsOn = !EditModeIsOn;
			LoadingOverlay.SetMessage( Resources.GetString( Resource.String.updating_text ));

			if (EditModeIsOn)
			{
				EditButton.SetImageDrawable( Resources.GetDrawable( Resource.Drawable.done_button) );
				TimeContainer.Clickable = true;
				EventTitle.Clickable = true;
				Description.Clickable = true;
				Location.Clickable = true;
				TypeGlyph.Clickable = true;
				// Website is clickable in edit mode even when empty, so the goodies editor can
				// still be opened from it.
				Website.Clickable = true;
				// Attached while editing and removed again when edit mode is left.
				Website.Click += EditGoodies;
			} else {
				LoadingOverlay.Show();
				Website.Click -= EditGoodies;
				EditButton.SetImageDrawable( Resources.GetDrawable( Resource.Drawable.edit_dates_button) );
				TimeContainer.Clickable = false;
				EventTitle.Clickable = false;
				Description.Clickable = false;
				Location.Clickable = false;
				TypeGlyph.Clickable = false;

				// Without a website the label goes back to non-clickable; with one it stays
				// clickable so OpenWebsite still runs.
				if(string.IsNullOrEmpty (((ApplicationState)Application).EventChosen.Website))
				{
					Website.Clickable = false;
				}

				try
				{
					await ((ApplicationState)Application).EventChosen.Update();
					LoadingOverlay.Dismiss();
					// Finishing and starting the same intent rebuilds every view from the saved
					// event. On failure the activity stays in view mode and only a toast is shown.
					this.Finish();
					StartActivity(this.Intent);
				}
				catch
				{
					LoadingOverlay.Dismiss();
					Toast.MakeText(this, Resources.GetString(Resource.String.error_message), ToastLength.Long).Show();
				}
			}

		}

		/// <summary>
		/// Each editor is started without extras and without a result code; this screen refills its
		/// views only when ToggleEditMode restarts it.
		/// </summary>
		private void EditGoodies (object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(EditEventGoodiesActivity));
			StartActivity(intent);
		}

		private void EditType(object sender, EventArgs e) 
		{
			var intent = new Intent(this, typeof(EditEventTypeActivity));
			StartActivity(intent);
		}

		private void EditLocation (object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(EditEventWhereActivity));
			StartActivity(intent);
		}

		private void EditName(object sender, EventArgs e) 
		{
			var intent = new Intent(this, typeof(EditEventNameActivity));
			StartActivity(intent);
		}

		private void EditTime(object sender, EventArgs e) 
		{
			var intent = new Intent(this, typeof(EditEventWhenActivity));
			StartActivity(intent);
		}
			
		
		/// <summary>
		/// The attendee query is awaited through a continuation that copies the results into a
		/// dictionary keyed 0, 1, 2, ... in query order. A faulted query makes attendees.Result
		/// throw inside the continuation, and that surfaces here at the await.
		/// </summary>
		private async void FetchAttendees()
		{
			Dictionary<int, Attendee> Attendees = null;

			try
			{		
				var AttendeeSearch = ((ApplicationState)Application).EventChosen.Attendees(null);
				await AttendeeSearch.ContinueWith(attendees => {
					Attendees = new Dictionary<int, Attendee>();
					int i = 0;
					foreach(var Attendee in attendees.Result)
					{
						try 
						{
							Attendees.Add(i++, Attendee);
						}
						catch 
						{
							Console.WriteLine("some attendee doesn't exist anymore");
						}
					}
				});
			}
			catch (Exception e)
			{
				Console.WriteLine("SHIT'S BROKEN: " + e);
				// With no attendees to draw, only the spinner is taken away.
				RunOnUiThread(() => AttendingContainer.RemoveView(AttendeeProgressBar));
				return;
			}
			// DrawAttendees touches views, so it is posted to the UI thread.
			RunOnUiThread(() => { DrawAttendees(Attendees); });
		}

		/// <summary>
		/// Recomputes Attendee_Count from scratch and counts only attendees whose Person.Value is
		/// not null: 5 attendees with 2 null persons give 3 rows and a count of 3. The recount is
		/// then saved with Update, ignoring failure, and the spinner is removed last.
		/// </summary>
		private async void DrawAttendees(Dictionary<int, Attendee> attendees)
		{
			((ApplicationState)Application).EventChosen.Attendee_Count = 0;
			foreach (var att in attendees.Values)
			{
				
				var item = LayoutInflater.Inflate (Resource.Layout.EventProfile_Attendee_Item, AttendingContainer, false);
				var attendeeImage = item.FindViewById<ImageView>(Resource.Id.ItemPlaceholder);
				var Name = item.FindViewById<TextView>(Resource.Id.NameLabel);
				try
				{
					if (att.Person.Value != null)
					{
						((ApplicationState)Application).EventChosen.Attendee_Count++;

						if(att.Person.Value.PictureThumb != null && att.Person.Value.PictureThumb.DownloadUrl != null)
						{
							// Picasso loads the thumbnail into the row; a person without a
							// thumbnail URL gets the placeholder avatar.
							Picasso.With(this).Load(att.Person.Value.PictureThumb.DownloadUrl).Into(attendeeImage);
						} 
						else 
						{
							attendeeImage.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.avatar_male_placeholder));
						}

						Name.Text = att.Person.Value.GetNameAgeString();
						// A local copy for the click closure to capture.
						var att1 = att;

						// Stores the person as PersonChosen, pushes this activity, then opens
						// ProfileActivity.
						item.Click += delegate {
							((ApplicationState)Application).PersonChosen = att1.Person.Value;
							((ApplicationState)Application).ParentActivityStack.Push(this);
							var profileIntent = new Intent(this, typeof(ProfileActivity));
							StartActivity(profileIntent);
						};

						AttendingContainer.AddView (item);
						AttendingContainer.Invalidate ();

					}


             	}
				catch (Exception e)
				{
					// A failure while reading one attendee's person skips only that row.
					Console.WriteLine("attendee deleted: " + e);
				}
			}
			try
			{
				await ((ApplicationState)Application).EventChosen.Update();
			}
			catch 
			{ }
			AttendingContainer.RemoveView(AttendeeProgressBar);
		}

		/// <summary>
		/// Builds the photo strip on a thread-pool thread and posts each view to the UI thread in
		/// order: spinner first, then one tile per picture, then the add-photo tile, and the
		/// spinner is removed last. The add-photo tile is always added, even when Pictures is null.
		/// </summary>
		private void DrawPhotos() {

			System.Threading.ThreadPool.QueueUserWorkItem (o => 
			{
				ProgressBar prgrss;
				prgrss = new ProgressBar(this);
				prgrss.Indeterminate = true;
				RunOnUiThread(() => PhotoContainer.AddView(prgrss));

				// Copies the container's layout params and shares one 200 by 200 pixel instance
				// among all tiles.
				LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(PhotoContainer.LayoutParameters);
				lp.Width = 200;
				lp.Height = 200;
				
				if(((ApplicationState)Application).EventChosen.Pictures != null)
				{
					foreach(KinveyFileReference photoRef in ((ApplicationState)Application).EventChosen.Pictures) 
					{
						ImageView img = new ImageView(this); 
						img.LayoutParameters = lp;
						// UrlImageViewHelper loads the image from the file reference's download
						// URL.
						img.SetUrlDrawable(photoRef.DownloadUrl);
						// A local copy, so each tile's click opens its own picture.
						KinveyFileReference photo1 = photoRef;
						img.Click += (sender, e) => 
						{
							LightBoxPhotoUrl = photo1.DownloadUrl;
							OpenLightbox(sender, e);
						};

						RunOnUiThread(() => PhotoContainer.AddView(img));
					}
				}

				RunOnUiThread(() => {
					ImageView LoadPhotos = new ImageView(this);
					LoadPhotos.SetBackgroundDrawable(this.Resources.GetDrawable(Resource.Drawable.addphoto));
					LoadPhotos.LayoutParameters = lp;
					LoadPhotos.Click += OpenPictureOptions;
					PhotoContainer.AddView(LoadPhotos);
					PhotoContainer.RemoveView(prgrss);
				});

			});
		}

		/// <summary>
		/// Opens the lightbox for LightBoxPhotoUrl with its delete button enabled, after pushing
		/// this activity on ParentActivityStack.
		/// </summary>
		private void OpenLightbox(object sender, EventArgs e) 
		{
			Intent intent = new Intent(this, typeof(LightBoxActivity));
			intent.PutExtra("DOWNLOAD_URL", LightBoxPhotoUrl);
			intent.PutExtra("SHOW_DELETE_BUTTON", "YES");
			((ApplicationState)Application).ParentActivityStack.Push(this);
			StartActivity(intent);
		}

		private void CloseLightBox(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The options come from TakePhotoOptions; TakeAPicture reads index 0 as camera and index 1
		/// as gallery.
		/// </summary>
		private void OpenPictureOptions(object sender, EventArgs eventArgs) 
		{
			var builder = new AlertDialog.Builder(this, AlertDialog.ThemeHoloLight);
			builder.SetTitle( Resources.GetString( Resource.String.take_a_picture ));	
			builder.SetItems (Resource.Array.TakePhotoOptions, TakeAPicture);
			builder.Create ();
			builder.Show ();
		}

		/// <summary>
		/// Index 0 asks the camera to write a new GUID-named JPEG in PhotoDir and keeps that file
		/// in _picture_taken for OnActivityResult; index 1 opens a chooser for any image type; any
		/// other index does nothing.
		/// </summary>
		private void TakeAPicture(object sender, DialogClickEventArgs dialogClickEventArgs) {
			Intent cameraIntent;
			
			if(dialogClickEventArgs.Which == 0)
			{
				cameraIntent = new Intent("android.media.action.IMAGE_CAPTURE");
				_picture_taken = new Java.IO.File(((ApplicationState)Application).PhotoDir,
				                                  string.Format("WM_photo_{0}.jpg", Guid.NewGuid()));
	
				cameraIntent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(_picture_taken));
				
				StartActivityForResult(cameraIntent, CAMERA_REQUEST);
			} 
			else if(dialogClickEventArgs.Which == 1) 
			{
				cameraIntent = new Intent();
				cameraIntent.SetType ("image/*");
				cameraIntent.SetAction(Intent.ActionGetContent);
				StartActivityForResult(Intent.CreateChooser(cameraIntent, "Select Picture"), PICK_IMAGE);
			}
			
		}
		
		/// <summary>
		/// Request codes: camera 0, gallery 1000; the crop uses the literal 666 in OpenImageCrop
		/// and OnActivityResult.
		/// </summary>
		const int CAMERA_REQUEST = 0;
		const int PICK_IMAGE = 1000;
		private Java.IO.File _picture_taken;
		/// <summary>
		/// Cancelled results are ignored. Camera and gallery results lead to the crop, and the crop
		/// result leads to the upload. Any exception dismisses a showing overlay and shows an error
		/// toast.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data); 

			if(resultCode != Result.Canceled)
			{
				try
				{
					switch (requestCode) 
					{ 
					case CAMERA_REQUEST:  // the picture was just taken with the camera
					
						// make the picture just taken visible in the gallery
						Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
						Android.Net.Uri contentUri = Android.Net.Uri.FromFile(_picture_taken); 
						mediaScanIntent.SetData(contentUri);
						this.SendBroadcast(mediaScanIntent);
						
						// PicturePath is set only when the file decodes to a bitmap; the crop
						// opens either way.
						using (Bitmap bmp = BitmapFactory.DecodeFile(_picture_taken.Path))
						{
							if (bmp != null)
							{
								PicturePath = _picture_taken.Path;
							}
						}

						// show the image crop proced
						OpenImageCrop();
					
						break;
						
						case PICK_IMAGE: // the picture was picked from the gallery
						
						// Resolves the content URI to a file path through the media "_data"
						// column.
						string path = GetPathToImage(data.Data);
						// When the path cannot be found a toast is shown and no crop opens.
						if (path == null) 
						{
							Toast.MakeText (this, Resources.GetString(Resource.String.pickImage_error), ToastLength.Long).Show ();
						}
						else 
						{
							PicturePath = path;
							// show the image crop proced
							OpenImageCrop();
						}

						break;
							
					case 666: // when the image is edit and crop
						// The cropped bitmap is read from the application's TempPhoto, not from
						// the result intent.
						ChangePhoto(((ApplicationState)Application).TempPhoto);
						break;
					}
				}
				catch
				{
					if(LoadingOverlay.IsShowing)
					{
						LoadingOverlay.Dismiss();
					}
					Toast.MakeText(this, Resources.GetString(Resource.String.error_message), ToastLength.Long).Show();
				}
			}
		}

		/// <summary>
		/// Starts the crop activity on PicturePath, asking it to scale and return data; its result
		/// comes back as 666.
		/// </summary>
		private void OpenImageCrop()
		{
			Intent cropIntent = new Intent(this, typeof(CropImage));
			cropIntent.PutExtra("image-path", PicturePath);
			cropIntent.PutExtra("scale", true);
			cropIntent.PutExtra("return-data", true);
			StartActivityForResult(cropIntent, 666);
		}

		/// <summary>
		/// Compresses to PNG, where the quality argument has no effect, then uploads publicly. The
		/// returned id is appended to Pictures, which is created when null, and the event is saved.
		/// The photo strip is not redrawn here.
		/// </summary>
		private async void ChangePhoto (Bitmap bmp)
		{
			LoadingOverlay.Show();
			byte[] bitMapData;
			using (var stream = new MemoryStream())
			{
				bmp.Compress(Bitmap.CompressFormat.Png, 0, stream);
				bitMapData = stream.ToArray();
			}
			var fileService = Kinvey.Core.KinveyFactory.GetFileService ();
			try
			{
				string Id = await fileService.Upload ("png", KinveyFileAccess.PUBLIC, bitMapData);
				if (((ApplicationState)Application).EventChosen.Pictures == null)
				{
					var pictures = new List<KinveyFileReference>();
					pictures.Add(new KinveyFileReference { Id = Id });
					((ApplicationState)Application).EventChosen.Pictures = pictures;
				}
				else 
				{
					((ApplicationState)Application).EventChosen.Pictures.Add(new KinveyFileReference { Id = Id });
				}

				await ((ApplicationState)Application).EventChosen.Update();
				
			}
			catch 
			{
				// error message
				LoadingOverlay.Dismiss();
				Toast.MakeText(this, Resources.GetString(Resource.String.error_message), ToastLength.Long).Show();
				return;
			}

			LoadingOverlay.Dismiss();
			// changeDone successfully message
			Toast.MakeText(this, Resources.GetString(Resource.String.event_photo_changed), ToastLength.Long).Show();


		}

		/// <summary>
		/// Loads the cursor synchronously on the calling thread and reads "_data" from the first
		/// row; returns null when the loader yields no cursor.
		/// </summary>
		private string GetPathToImage(Android.Net.Uri uri)
		{
			string doc = null;
			string[] proj = new[] { "_data" };
			var loader = new CursorLoader(this, uri, proj, null, null, null);

			var cursor = (ICursor)loader.LoadInBackground();
			if (cursor != null)
			{
				var column_index = cursor.GetColumnIndexOrThrow ("_data");
				cursor.MoveToFirst ();
				doc = cursor.GetString(column_index);
				cursor.Close ();
			}
			return doc;
		}

		/// <summary>
		/// Back is consumed and replaced by the same up navigation as the action bar.
		/// </summary>
		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				AndroidService.NavigateUp (this, false);
				return true;
			}

			return base.OnKeyDown (keyCode, e);
		}

		//Navigation item was selected
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			((ApplicationState)Application).PageSaver = 1;

			// PageSaver ends as 0 only for the people toggle and as 1 for any other item; every
			// item then navigates up.
			if (item.ItemId == Resource.Id.menu_action_toggle_event)
			{
				((ApplicationState)Application).PageSaver = 1;
			}
			else if (item.ItemId == Resource.Id.menu_action_toggle_people)
			{
				((ApplicationState)Application).PageSaver = 0;
			}

			Console.WriteLine("Navigate Up");
			AndroidService.NavigateUp(this, false);
			return base.OnOptionsItemSelected(item);
		}

		//Setup the actionbar items
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// Inflates the shared action bar menu, keeps its items for OnPrepareOptionsMenu and
			// hides message send.
			this.MenuInflater.Inflate(Resource.Menu.actionbar_menu, menu);

			EventFilterAction = menu.FindItem(Resource.Id.menu_action_event_filter);
			EventAgendaAction = menu.FindItem(Resource.Id.menu_action_event_agenda);
			EventCreateAction = menu.FindItem(Resource.Id.menu_action_event_create);
			AgendaEventAction = menu.FindItem(Resource.Id.menu_action_agenda_event);
			PeopleFilterAction = menu.FindItem(Resource.Id.menu_action_people_filter);
			PeopleFavoritesAction = menu.FindItem(Resource.Id.menu_action_people_favorites);
			FavoritesPeopleAction = menu.FindItem(Resource.Id.menu_action_favorite_people);
			MessageSendAction = menu.FindItem(Resource.Id.menu_action_message_send);
			PeopleToggleAction = menu.FindItem(Resource.Id.menu_action_toggle_people);
			EventToggleAction = menu.FindItem(Resource.Id.menu_action_toggle_event);

			MessageSendAction.SetVisible(false);

			return base.OnCreateOptionsMenu(menu);
		}

		/// <summary>
		/// Hides the event and people actions so that only the two toggles show on this screen.
		/// </summary>
		public override bool OnPrepareOptionsMenu (IMenu menu)
		{
			EventFilterAction.SetVisible(false);
			EventAgendaAction.SetVisible(false);
			EventCreateAction.SetVisible(false);
			AgendaEventAction.SetVisible(false);

			PeopleFilterAction.SetVisible(false);
			PeopleFavoritesAction.SetVisible(false);
			FavoritesPeopleAction.SetVisible(false);

			PeopleToggleAction.SetVisible(true);
			EventToggleAction.SetVisible(true);
			return base.OnPrepareOptionsMenu(menu);

		}
	}
}
