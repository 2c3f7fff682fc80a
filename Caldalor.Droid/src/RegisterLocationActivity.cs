/*
 * Collects the user's location during registration. Once the Play services location client
 * connects, any last known device fix centres the map and fills the postcode field, which the user
 * can then edit. Validation stores the typed text, its geocoded coordinates, the hide flag and a
 * location on the Person held by the application object, then saves that Person off the UI thread.
 * A successful save opens the preferences screen. A failed save or a failed connection dismisses
 * the spinner and shows a toast.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Location;
using Android.Gms.Common;
using Android.Runtime;

using Kinvey.Core;

using Caldalor.Core;

namespace Caldalor.Droid
{
	/// <summary>
	/// The activity passes itself as the context and as both listeners, so the location client
	/// reports its connection result back to this class.
	/// </summary>
	[Activity (
		Label = "RegisterLocationActivity",
		ScreenOrientation = ScreenOrientation.Portrait,
		WindowSoftInputMode=SoftInput.AdjustResize
	)]		
	[MetaData("android.support.PARENT_ACTIVITY", Value="caldalor.droid.RegisterNameActivity")]
	public class RegisterLocationActivity : Activity, IGooglePlayServicesClientConnectionCallbacks , IGooglePlayServicesClientOnConnectionFailedListener{
		/// <summary>
		/// One spinner serves both the connecting and the saving phases. It cannot be cancelled, so
		/// only the callbacks below dismiss it.
		/// </summary>
		private ProgressDialog LoadingOverlay;

		private LocationClient LocClient;
		private GoogleMap Map;
		private EditText LocationInput;
		/// <summary>
		/// Toggled by the hide-town button and copied into Person.HideLoc on validation.
		/// HideLocCheck mirrors it with a full or empty check image.
		/// </summary>
		private bool HideLoc;
		private ImageView HideLocCheck;

		/// <summary>
		/// Set in OnConnected. It stays null if no fix was available, and Validate then geocodes
		/// the typed text instead.
		/// </summary>
		private Location UserLocation = null;
		
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.RegisterLocation);
			this.ActionBar.Hide ();

			this.LoadingOverlay = new ProgressDialog (this);
			this.LoadingOverlay.Indeterminate = true;
			this.LoadingOverlay.SetProgressStyle (ProgressDialogStyle.Spinner);
			this.LoadingOverlay.SetMessage(Resources.GetString(Resource.String.google_play_services_connect));
			this.LoadingOverlay.SetCancelable (false);
			
			
			RunOnUiThread(() => this.LoadingOverlay.Show());

			// The result of connecting arrives through OnConnected or OnConnectionFailed, and each
			// of them dismisses the spinner shown above.
			System.Threading.ThreadPool.QueueUserWorkItem(o => {
				LocClient = new LocationClient (this, this, this);
				LocClient.Connect();
			});
			
			
			this.HideLoc = false;
			
			this.LocationInput = FindViewById<EditText>(Resource.Id.location_input);
			this.HideLocCheck = FindViewById<ImageView>(Resource.Id.hideTown_check);
			
			LinearLayout progress = FindViewById<LinearLayout> (Resource.Id.progress_indicator);
			
			
			
			MapFragment MapFragment = FragmentManager.FindFragmentById(Resource.Id.map) as MapFragment;
			this.Map = MapFragment.Map;
			Map.MyLocationEnabled = true;
			
			Map.UiSettings.ZoomControlsEnabled = false;
			Map.UiSettings.CompassEnabled = false;
			
			RelativeLayout hideTownBtn = FindViewById<RelativeLayout>(Resource.Id.hideTown_btn);
			Button backButton = FindViewById<Button>(Resource.Id.backButton);
			Button ValidateButton = FindViewById<Button>(Resource.Id.validate_btn);
			
			
			foreach(ImageView pd in ImageService.DrawProgress (this, 2, 6)){
				progress.AddView (pd);
			}

			
			hideTownBtn.Click += ToggleHideLoc;
			ValidateButton.Click += Validate;
			backButton.Click += (sender, e) => {
				AndroidService.NavigateUp(this, false);
			};
		}
		
		private void ToggleHideLoc(object sender, EventArgs e){
			this.HideLoc = !this.HideLoc;
			if(this.HideLoc){
				HideLocCheck.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.check_full));
			}else{
				HideLocCheck.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.check_empty));
			}
		}
		
		/// <summary>
		/// Needs non-empty text. Empty input only shows a toast and changes nothing on the Person.
		/// </summary>
		private async void Validate(object sender, EventArgs e){
			
			if(!String.IsNullOrEmpty(this.LocationInput.Text)){
				
				this.LoadingOverlay.Show();
				
				double[] coords = null;
				
				if(this.UserLocation != null){
					 // The array order is longitude then latitude, which is the order handed to
					 // KinveyLocation below.
					 coords = new double[]{this.UserLocation.Longitude, this.UserLocation.Latitude};
				}else{
					 coords = await UserHelpers.GetCoordFromString(this.LocationInput.Text, this);
				}
				
				// The typed text is geocoded even when a device fix exists. So Zip and
				// ZipGeoLocation always describe the entered text, while Location may be the
				// device position.
				double[] ZipLocation = await UserHelpers.GetCoordFromString(this.LocationInput.Text, this);
				
				((ApplicationState)this.Application).Person.Zip = this.LocationInput.Text;
				((ApplicationState)this.Application).Person.ZipGeoLocation = new KinveyLocation(ZipLocation);
				((ApplicationState)this.Application).Person.HideLoc = this.HideLoc;
				
				((ApplicationState)this.Application).Person.Location = new KinveyLocation(coords);
				
				// Update reports its outcome back through RunOnUiThread.
				System.Threading.ThreadPool.QueueUserWorkItem(Update);
				
				
				
			}else{
				Toast.MakeText(this, this.Resources.GetString(Resource.String.registration_location_error_zipEmpty), ToastLength.Long ).Show ();
			}
		}
		
		public void OnConnected(Bundle bundle){
			
			if(this.LocClient.LastLocation != null){
				
				this.UserLocation = this.LocClient.LastLocation;
				
				LatLng ll = new LatLng(UserLocation.Latitude, UserLocation.Longitude);
				CameraPosition.Builder camBuilder = CameraPosition.InvokeBuilder();
				camBuilder.Target(ll);
				// Zoom 18 with a 65-degree tilt gives a close, tilted view of the fix.
				camBuilder.Zoom(18);
				camBuilder.Tilt(65);
				CameraPosition cam = camBuilder.Build();
				
				CameraUpdate camUpdate = CameraUpdateFactory.NewCameraPosition(cam);
				this.Map.MoveCamera(camUpdate);
				
				this.LocationInput.Text = UserHelpers.GetZipFromCoord(this, this.UserLocation);
				
				// A null postcode lookup leaves the field without a usable value, and the toast
				// asks the user to type one.
				if(UserHelpers.GetZipFromCoord(this, this.UserLocation) == null){
					Toast.MakeText(this, Resources.GetString(Resource.String.location_error_noZip), ToastLength.Long ).Show ();
				}
				
			}
			
			
			
			// Dismissed whether or not a fix was found, so the user can type a postcode by hand.
			this.LoadingOverlay.Dismiss();
		}
		
		public void OnDisconnected(){
			
		}
		
		public void OnConnectionFailed(ConnectionResult result){
			System.Console.WriteLine("CONNECTION FAILED");
			
			// Acts only while the spinner is still showing, so a failure reported after it was
			// dismissed shows no toast.
			if(this.LoadingOverlay.IsShowing){
				this.LoadingOverlay.Dismiss();
				Toast.MakeText(this, Resources.GetString(Resource.String.location_error), ToastLength.Long ).Show ();
			}
			
		}
		
		protected override void OnPause ()
		{
			base.OnPause ();
			if(this.LocClient != null && this.LocClient.IsConnected){
				this.LocClient.Disconnect();
			}
		}
		
		
		/// <summary>
		/// Runs on a pool thread. Any exception from the save leads to FormError and success leads
		/// to Success, both on the UI thread.
		/// </summary>
		private async void Update(object o){
			try{
				await ((ApplicationState)this.Application).Person.Update();
				this.RunOnUiThread(() => Success());
			
			}catch{
				this.RunOnUiThread(() => FormError());
			
			}
			
		}
		
		/// <summary>
		/// Dismisses the spinner before starting the next registration screen.
		/// </summary>
		private void Success(){
			this.LoadingOverlay.Dismiss();				
			Intent intent = new Intent(this, typeof(RegisterPreferencesActivity));
			this.StartActivity(intent);
		
		}
		
		private void FormError(){
			this.LoadingOverlay.Dismiss();
			Toast.MakeText(this, Resources.GetString(Resource.String.registration_error), ToastLength.Long ).Show ();
		}
	}
}
