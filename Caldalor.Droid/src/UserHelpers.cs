/*
 * Static helpers that turn a Person's preference and profile dictionaries into display text and
 * counts, look up places through the Android Geocoder and the Places web service, and upload a
 * profile picture. Each string builder walks a dictionary of option flags and joins the lowercased
 * descriptions of the true entries with commas. Both venue lookups share one HttpClient and the
 * PLACES_BASE_URL and PLACES_API_KEY fields. They build a query URL and read the first result of
 * the JSON reply through dynamic access. Several methods return null when a lookup finds nothing
 * or reading the result throws.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Android.Content;
using Android.Graphics;
using Caldalor.Core;
using Kinvey.Core;
using Android.Locations;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;
using System.Globalization;

namespace Caldalor.Droid
{
	public static class UserHelpers
	{
		public static readonly string PLACES_API_KEY = "YOUR_PLACES_API_KEY";

		/// <summary>
		/// The Places web service's address; the PLACES_BASE_URL setting points it elsewhere.
		/// </summary>
		public static readonly string PLACES_BASE_URL = System.Environment.GetEnvironmentVariable ("PLACES_BASE_URL") ?? "https://maps.googleapis.com/maps/api/place/";

		/// <summary>
		/// One client for every venue lookup, so no connections are left behind per call.
		/// </summary>
		static readonly HttpClient Http = new HttpClient ();

		public static string GetIdentityString(Person p){
			string s = string.Empty;

			// Only entries flagged true are added, and the empty-string check keeps a separator
			// off the first one; for example {A:true, B:false, C:true} gives "a, c", in the
			// dictionary's enumeration order.
			foreach (KeyValuePair<SexualPreference,bool> k in p.SexualPreference) {
				if (k.Value) {
					if (s == string.Empty) {
						s += k.Key.Description ().ToLower ();
					}else{
						s += ", " + k.Key.Description ().ToLower ();						
					}
				}
			}

			return s;
		}

		public static string GetOnlineString(Person p){
			// An empty string means neither a last-update time nor a last-active value was ever
			// set.
			if (p.LastUpdate == DateTime.MinValue && string.IsNullOrEmpty (p.LastActive))
				return string.Empty;

			// An update within ten minutes of DateTime.Now counts as online: one at 12:55 checked
			// at 13:00 qualifies, one at 12:45 does not.
			if (p.LastUpdate > DateTime.Now.AddMinutes (-10))
				return "Online now!";
			
			return "Last Online on " ;
		}

		public static string GetIdentityFilterString(Person p){
			string s = string.Empty;

			// Same joining as GetIdentityString, but over SexualPreferenceFilter.
			foreach (KeyValuePair<SexualPreference,bool> k in p.SexualPreferenceFilter) {
				if (k.Value) {
					if (s == string.Empty) {
						s += k.Key.Description ().ToLower ();
					}else{
						s += ", " + k.Key.Description ().ToLower ();						
					}
				}
			}

			return s;
		}

		public static string GetLookingForString(Person p){
			string s = string.Empty;

			// Same joining over LookingFor; the first match is assigned rather than appended, with
			// the same result.
			foreach (KeyValuePair<lookingForOpt,bool> k in p.LookingFor) {
				if (k.Value) {
					if (s == string.Empty) {
						s = k.Key.Description ().ToLower ();
					}else{
						s += ", " + k.Key.Description ().ToLower ();
					}
				}                
			}

			return s;
		}

		public static string GetLookingForFilterString(Person p){
			string s = string.Empty;

			foreach (KeyValuePair<lookingForOpt,bool> k in p.LookingForFilter) {
				if (k.Value) {
					if (s == string.Empty) {
						s = k.Key.Description ().ToLower ();
					}else{
						s += ", " + k.Key.Description ().ToLower ();
					}
				}                
			}

			return s;
		}

		public static int GetNumTweetsAnswered(Person p){
			int i = 0;
			// Keys whose answer is null or empty are not counted.
			foreach (KeyValuePair<ProfileQuestionType,string> k in p.Profile) {
				if (!string.IsNullOrEmpty(k.Value))
					i++;
			}
			return i;
		}

		public static int GetFirstTweetAnswered(Person p, Context context){
			int i = 0;
			// Returns the index in the application's TweetQuestions array of the first answered
			// entry in dictionary order, or 0 when none is answered. The context's
			// ApplicationContext must be an ApplicationState, or the cast throws.
			foreach (KeyValuePair<ProfileQuestionType,string> k in p.Profile) {
				if (!string.IsNullOrEmpty (k.Value)) {
					foreach (ProfileQuestionType q in ((ApplicationState)context.ApplicationContext).TweetQuestions) {
						if (q == k.Key)
							return Array.IndexOf (((ApplicationState)context.ApplicationContext).TweetQuestions, q);
					}
				}
				i++;
			}
			return 0;
		}

		public static int GetNumShortAnswered(Person p){
			int i = 0;
			// Counts the WhenYouSeeMe entries with a non-empty answer.
			foreach (KeyValuePair<WhenYouSeeMeType,string> k in p.WhenYouSeeMe) {
				if (!string.IsNullOrEmpty(k.Value))
					i++;
			}
			return i;
		}

		public static Dictionary<int,string[]> GetTweetsAnswered(Person p){
			Dictionary<int,string[]> d = new Dictionary<int,string[]>();
			// i advances only on answered entries, so keys run 0..n-1 with no gaps: answers to the
			// first and third questions get keys 0 and 1, each holding {description, answer}.
			int i = 0;
			foreach (KeyValuePair<ProfileQuestionType,string> k in p.Profile) {
				if (!string.IsNullOrEmpty(k.Value)){
					d.Add(i,new string[]{k.Key.Description(),k.Value});	
					i++;
				}
			}
			return d;
		}

		public static async Task<double[]> GetCoordFromString(string address, Context c){
			Geocoder g = new Geocoder (c);
			IList<Address> addr = await g.GetFromLocationNameAsync (address, 1);
			// Longitude comes first. An empty result list makes FirstOrDefault return null, and
			// the member access then throws, which the catch turns into null.
			try{
				return new double[]{addr.FirstOrDefault().Longitude,addr.FirstOrDefault().Latitude};
			}catch{
				return null;
			}

		}

		public static string GetZipFromCoord(Context c, Location l){
			Geocoder g = new Geocoder(c);
			// An empty list makes addr null, and null is returned.
			Address addr = g.GetFromLocation (l.Latitude, l.Longitude, 1).FirstOrDefault ();
			return addr == null ? null : addr.PostalCode;
		}

		public static string GetAddressFromCoord(Context c, Location l){

			// The geocoder is given the device's configured locale, so the address parts come back
			// in that locale.
			Java.Util.Locale locale = c.Resources.Configuration.Locale;
			Geocoder g = new Geocoder(c,locale);
			Address addr = g.GetFromLocation (l.Latitude, l.Longitude, 1).FirstOrDefault ();
			if (addr == null)
				return null;
			return addr.GetAddressLine(0) + " " + addr.Locality + ", " + addr.AdminArea + " " + addr.PostalCode;
		}

		public static async Task<Venue> GetVenueFromCoord(Location l){
			Uri requestUri;

			// The invariant culture keeps a decimal point in the "lat,lng" pair under
			// comma-decimal locales. Ranking by distance makes result 0 the nearest food,
			// restaurant or bar.
			requestUri = new Uri (PLACES_BASE_URL + "nearbysearch/json?location="
				+ l.Latitude.ToString (CultureInfo.InvariantCulture)
				+ ","
				+ l.Longitude.ToString (CultureInfo.InvariantCulture)
				+ "&sensor=true&types=food|restaurant|bar&rankby=distance&key="
				+ PLACES_API_KEY);

			Venue v = new Venue ();
			HttpResponseMessage response = await Http.GetAsync(requestUri);

			if (response.IsSuccessStatusCode) {
				var content = await response.Content.ReadAsStringAsync();
				dynamic places = JsonConvert.DeserializeObject(content);
				try{
					v.Title = (string)places.results[0].name;
					v.Location = (string)places.results[0].vicinity;
					v.VenueId = (string)places.results[0].id;
					// The category is parsed from the second entry in types, then the third, then
					// defaults to Food whenever an entry is missing or does not exactly match a
					// VenueCategory name.
					try{
						v.Category = (VenueCategory)Enum.Parse(typeof(VenueCategory),(string)places.results[0].types[1].ToString());
					}catch{
						try{
							v.Category = (VenueCategory)Enum.Parse(typeof(VenueCategory),(string)places.results[0].types[2].ToString());
						}catch{
							v.Category = VenueCategory.Food;
						}
					}
						
					// Rating is optional, so a failure to read it is ignored and the venue is
					// still returned.
					try{
						v.Rating = places.results[0].rating;
					}catch{}
					return v;
				}catch{
					return null;
				}
			}
			return null;
		}

		public static async Task<Venue> GetVenueListFromName(string name){
			Uri requestUri;

			// Escaping keeps spaces and '&' inside the query value, and a null name searches for
			// an empty string.
			requestUri = new Uri (PLACES_BASE_URL + "textsearch/json?query="
				+ Uri.EscapeDataString (name ?? string.Empty)
				+ "&types=establishment&key="
				+ PLACES_API_KEY);

			Venue v = new Venue ();
			HttpResponseMessage response = await Http.GetAsync(requestUri);

			if (response.IsSuccessStatusCode) {
				var content = await response.Content.ReadAsStringAsync();
				// The whole reply is first mapped onto Venue, then fields from the first result
				// overwrite it. If reading them throws, the partly filled venue is returned
				// instead of null.
				v = JsonConvert.DeserializeObject<Venue> (content);
				dynamic places = JsonConvert.DeserializeObject(content);
				try{
					v.Title = (string)places.results[0].name;
					v.Location = (string)places.results[0].formatted_address;
					v.VenueId = (string)places.results[0].id;
					try{
						v.Category = (VenueCategory)Enum.Parse(typeof(VenueCategory),(string)places.results[0].types[1].ToString());
					}catch{
						v.Category = VenueCategory.Food;
					}

					try{						
						v.Rating = places.results[0].rating;
					}catch{}
				}catch{

				}
			}
			return v;
		}

		public static async Task<bool> UpdateProfilePicture(Person p, Bitmap bitmap, Android.App.Application app){
			byte[] bitmapData;

			using (var stream = new System.IO.MemoryStream())
			{
				// PNG is lossless, so Android ignores the quality argument.
				bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
				bitmapData = stream.ToArray();
			} 


			IKinveyFileService fileService = KinveyFactory.GetFileService();

			// Both uploads are private and awaited one after the other, and their ids become the
			// person's picture and thumbnail references.
			string pictureId = await fileService.Upload("png", KinveyFileAccess.PRIVATE, bitmapData);
			string pictureThumbId = await fileService.Upload("png", KinveyFileAccess.PRIVATE, bitmapData);

			p.Picture = new KinveyFileReference{ Id = pictureId};
			p.PictureThumb = new KinveyFileReference{ Id = pictureThumbId};

			((ApplicationState)app).ProfilePicture = bitmap;
			// The bitmap is cached on ApplicationState before the person is saved. True is
			// returned once Update completes, and any exception from the uploads or the update
			// reaches the caller.
			await p.Update ();
			return true;
		}
	}
}
