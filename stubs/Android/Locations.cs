// Stand-in for Android.Locations and Google Play services (Android.Gms.Common, Android.Gms.Location,
// Android.Gms.Maps and its Model): location fixes come from the device's `location` command, the
// geocoder answers from a small place list (places.csv), and the map keeps its camera and markers.
// Only what the app calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; private set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2
    }

    public enum Power
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }

        public Power PowerRequirement { get; set; }
    }

    /// <summary>The phone's one location provider, "gps", fed by the device's fixes.</summary>
    public class LocationManager : Java.Lang.Object
    {
        internal static readonly LocationManager Instance = new LocationManager();
        readonly List<ILocationListener> listeners = new List<ILocationListener>();

        internal Location LastFix;

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            // Criteria and enabledOnly are ignored; Android can return another provider, or null
            // when none fits.
            return "gps";
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            // The provider, minTime and minDistance are ignored, so every fix from Fix reaches
            // every listener.
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            listeners.Remove(listener);
        }

        /// <summary>The app's process ended: its listeners are gone, the phone keeps its last fix.</summary>
        internal void RemoveAll()
        {
            listeners.Clear();
        }

        /// <summary>A fix from the phone's GPS, handed to the listeners on the UI thread.</summary>
        internal void Fix(double latitude, double longitude)
        {
            LastFix = new Location("gps") { Latitude = latitude, Longitude = longitude };
            foreach (var listener in listeners.ToList())
                Phone.Post(() => listener.OnLocationChanged(LastFix));
        }
    }

    /// <summary>A place of the list: postal code, town and region.</summary>
    public class Address : Java.Lang.Object
    {
        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }

        public string PostalCode { get; internal set; }

        public string Locality { get; internal set; }

        public string AdminArea { get; internal set; }

        public string GetAddressLine(int index)
        {
            return index == 0 ? Locality : null;
        }
    }

    /// <summary>Answers from places.csv: a place by its postal code or town, and the nearest place to a point.</summary>
    public class Geocoder : Java.Lang.Object
    {
        static List<Address> places;

        public Geocoder(Context context)
        {
        }

        public Geocoder(Context context, Java.Util.Locale locale)
        {
        }

        static List<Address> Places
        {
            get
            {
                if (places == null)
                {
                    using (var reader = new StreamReader(typeof(Geocoder).Assembly.GetManifestResourceStream("Android.places.csv")))
                        places = reader.ReadToEnd().Split('\n').Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Trim().Split(','))
                            .Select(f => new Address
                            {
                                PostalCode = f[0],
                                Locality = f[1],
                                AdminArea = f[2],
                                Latitude = double.Parse(f[3], CultureInfo.InvariantCulture),
                                Longitude = double.Parse(f[4], CultureInfo.InvariantCulture)
                            }).ToList();
                }
                return places;
            }
        }

        public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults)
        {
            var name = (locationName ?? string.Empty).Trim();
            // Only an exact postal code, or a town name matched ignoring case, is found; Android's
            // geocoder searches free text.
            IList<Address> found = Places.Where(p => p.PostalCode == name || string.Equals(p.Locality, name, StringComparison.OrdinalIgnoreCase))
                .Take(maxResults).ToList();
            return Task.FromResult(found);
        }

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            // The nearest places come from the squared differences in degrees, with no network
            // lookup, so the result is never empty unless the list is.
            return Places.OrderBy(p => Math.Pow(p.Latitude - latitude, 2) + Math.Pow(p.Longitude - longitude, 2)).Take(maxResults).ToList();
        }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
    }

    public interface IGooglePlayServicesClientConnectionCallbacks
    {
        void OnConnected(Bundle connectionHint);
        void OnDisconnected();
    }

    public interface IGooglePlayServicesClientOnConnectionFailedListener
    {
        void OnConnectionFailed(ConnectionResult result);
    }
}

namespace Android.Gms.Location
{
    /// <summary>Connects at once and gives the last fix the phone had.</summary>
    public class LocationClient : Java.Lang.Object
    {
        readonly Android.Gms.Common.IGooglePlayServicesClientConnectionCallbacks callbacks;

        public LocationClient(Context context, Android.Gms.Common.IGooglePlayServicesClientConnectionCallbacks connectionCallbacks,
            Android.Gms.Common.IGooglePlayServicesClientOnConnectionFailedListener connectionFailedListener)
        {
            // The connection-failed listener is dropped, because Connect here always succeeds.
            callbacks = connectionCallbacks;
        }

        public bool IsConnected { get; private set; }

        public Android.Locations.Location LastLocation { get { return Android.Locations.LocationManager.Instance.LastFix; } }

        public void Connect()
        {
            IsConnected = true;
            Phone.Post(() => callbacks.OnConnected(null));
        }

        public void Disconnect()
        {
            IsConnected = false;
        }
    }
}

namespace Android.Gms.Maps
{
    /// <summary>The fragment of a layout that shows a map.</summary>
    public class MapFragment : Fragment
    {
        public GoogleMap Map { get; } = new GoogleMap();
    }

    /// <summary>A map: its camera and its markers, which the screen shows.</summary>
    public class GoogleMap : Java.Lang.Object
    {
        internal readonly List<Model.MarkerOptions> Markers = new List<Model.MarkerOptions>();
        internal Model.CameraPosition Camera;

        public bool MyLocationEnabled { get; set; }

        public bool BuildingsEnabled { get; set; }

        public UiSettings UiSettings { get; } = new UiSettings();

        public void SetIndoorEnabled(bool enabled)
        {
        }

        public void MoveCamera(CameraUpdate update)
        {
            Camera = update.Position;
        }

        public Model.Marker AddMarker(Model.MarkerOptions options)
        {
            Markers.Add(options);
            return new Model.Marker();
        }

        public override string ToString()
        {
            var text = Camera == null ? "map" : "map at " + Camera.Target;
            foreach (var marker in Markers)
                text += ", marker " + marker.Title + " at " + marker.Position;
            return text;
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }

        public bool CompassEnabled { get; set; }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal Model.CameraPosition Position;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(Model.CameraPosition cameraPosition)
        {
            return new CameraUpdate { Position = cameraPosition };
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.####},{1:0.####}", Latitude, Longitude);
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        internal LatLng Target;

        public static Builder InvokeBuilder()
        {
            return new Builder();
        }

        public class Builder : Java.Lang.Object
        {
            readonly CameraPosition position = new CameraPosition();

            public Builder Target(LatLng location) { position.Target = location; return this; }

            /// <summary>
            /// Zoom and tilt are ignored; Android's camera position keeps them.
            /// </summary>
            public Builder Zoom(float zoom) { return this; }

            public Builder Tilt(float tilt) { return this; }

            /// <summary>
            /// Every Build call returns the same object, so a later Target call changes positions
            /// that were already built; Android builds a new one each time.
            /// </summary>
            public CameraPosition Build() { return position; }
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title;

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }

        public MarkerOptions SetTitle(string title) { Title = title; return this; }
    }

    public class Marker : Java.Lang.Object
    {
    }
}
