using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;

using Kinvey.Core;

using Caldalor.Core;
using Android.Graphics.Drawables;
using System.IO;
using Java.IO;

namespace Caldalor.Droid
{
    [Application]
    public class ApplicationState : Android.App.Application
    {
        #region Fields
        /// <summary>
        /// A person with a username and password, and methods for
        /// login and logout
        /// </summary>
        public Person Person { get; private set; }

        /// <summary>
        /// List of IDs of the events the person attends
        /// </summary>
        public HashSet<string> EventIDRolodex { get; set; }

        /// <summary>
        /// list of favorited person ids
        /// </summary>
        public HashSet<string> FavoritesIDRolodex { get; set; }

        /// <summary>
        /// Chosen event to pass through each page
        /// </summary>
        public Event EventChosen { get; set; }

        /// <summary>
        /// Chosen attendee to pass through each page
        /// </summary>
        public Person PersonChosen { get; set; }

        /// <summary>
        /// Current activity for adapters
        /// </summary>
        public Stack<Activity> ParentActivityStack { get; set; }

        /// <summary>
        /// directory to save pictures to
        /// </summary>
        /// <value>The photo dir.</value>
        public Java.IO.File PhotoDir { get; private set; }

        /// <summary>
        /// Amount of people to load
        /// </summary>
        public int PeopleLoadAmount;

        /// <summary>
        /// List of tweet types
        /// </summary>
        /// <value>The tweet questions.</value>
        public ProfileQuestionType[] TweetQuestions { get; private set; }

        /// <summary>
        /// List of event types
        /// </summary>
        /// <value>The types of events.</value>
        public EventType[] EventTypes { get; private set; }

        /// <summary>
        /// user provided password
        /// </summary>
        private string password;

        /// <summary>
        /// user provided username
        /// </summary>
        private string uname;

        /// <summary>
        /// Profile picture, we constantly change.
        /// </summary>
        /// <value>The profile picture.</value>
        public Bitmap ProfilePicture { get; set; }

        /// <summary>
        /// Saves page if connection was lost (1 = Nearby Adapter)
        /// </summary>
        /// <value>The page saver.</value>
        public int PageSaver { get; set; }

        /// <summary>
        /// The temporary photo holder
        /// </summary>
        /// <value>The temporary photo.</value>
        public Bitmap TempPhoto { get; set; }

        /// <summary>
        /// Gets or sets the action bar background.
        /// </summary>
        /// <value>The action bar background.</value>
        public ColorDrawable ActionBarBackground { get; set; }

        /// <summary>
        /// Height of the action bar
        /// </summary>
        /// <value>The height of the action bar.</value>
        public int ActionBarHeight { get; set; }
        #endregion

        /// <summary>
        /// Constructor for Application state, we made password and user names empty
        /// </summary>
        /// <param name="javaReference"></param>
        /// <param name="transfer"></param>
        public ApplicationState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            // Credentials stay empty until a login lambda stores them. FlashUser before any login
            // replays the empty values.
            this.password = string.Empty;
            this.uname = string.Empty;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            PageSaver = -1; // -1 default
            // The leading D9 is the alpha byte of an ARGB colour, giving a partly transparent
            // action bar.
            ActionBarBackground = new ColorDrawable(Color.ParseColor("#D962CAE3"));
            ParentActivityStack = new Stack<Activity>();
            EventIDRolodex = new HashSet<string>();
            FavoritesIDRolodex = new HashSet<string>();
            // Holds every EventType value in the enum's declared order.
            EventTypes = (EventType[])Enum.GetValues(typeof(EventType));


            //Relating to amount of people getting loaded
            //on devices that don't have a memory card,
            //the memory limit is 15mb, so to avoid any UI
            //hold up we will load over the already low limit
            // IF they are on WIFI
            ConnectivityManager conM = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
            // The Wi-Fi state is read once when the process starts. A later change of network does
            // not alter PeopleLoadAmount: 200 on Wi-Fi, otherwise 100.
            if ((conM.GetNetworkInfo(ConnectivityType.Wifi).GetState() == NetworkInfo.State.Connected)) {
                PeopleLoadAmount = 200;
            }
			else
				PeopleLoadAmount = 100;


            GetOverflowMenu();
        }

        /// <summary>
        /// Gets the overflow menu (the three dots in the corner if you don't
        /// have a dedicated hardware button)
        /// </summary>
        private void GetOverflowMenu()
        {
            try
            {
                ViewConfiguration config = ViewConfiguration.Get(this);
                // Reflection on a private framework field. When the field does not exist,
                // GetDeclaredField throws rather than returning null, and the catch below only
                // logs it.
                Java.Lang.Reflect.Field menuKeyField = config.Class.GetDeclaredField("sHasPermanentMenuKey");
                if (menuKeyField != null)
                {
                    menuKeyField.Accessible = true;
                    // Clearing the flag makes the action bar show the overflow menu even on
                    // devices with a hardware menu key.
                    menuKeyField.SetBoolean(config, false);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("[CATCH APPLICATION STATE]: " + ex);
            }
        }

        /// <summary>
        /// Inits the kinvey.
        /// </summary>
        public void InitKinvey()
        {
            Caldalor.Core.Caldalor.Current.Init();
        }

        /// <summary>
        /// Initializes a session for a person
        /// </summary>
        /// <returns>True if the login succeeded.</returns>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public async Task<bool> InitSession(string username, string password)
        {
            // InitSession may be reached from RegisterAndInitSession, which has already called
            // this, so Init runs twice on that path.
            this.InitKinvey();

            // login the user, await the result.
            bool success = await LoginUser(username.Trim(), password.Trim());

            // Save the tweet prompts
            this.SaveTweetPrompts();
            

            //set up profile for person
			if (Person != null)
			{
				Profile prof = new Profile();

                if (Person.Profile == null)
                {
                    Person.Profile = prof;
                }


				// TweetQuestions must already be set, which is why SaveTweetPrompts runs before
				// this block. Every prompt starts with an empty answer so the saved profile always
				// has all twelve keys.
				foreach (ProfileQuestionType pt in TweetQuestions)
				{
					prof.Add(pt, string.Empty);
				}

				// Answers the user already gave are copied over the empty defaults. Keys outside
				// TweetQuestions are copied too, so they survive, and null answers are normalised
				// to empty strings.
				foreach (KeyValuePair<ProfileQuestionType, string> r in Person.Profile)
				{
					if (!string.IsNullOrEmpty(r.Value))
					{
                        prof[r.Key] = r.Value;
					}
					else
					{
                        prof[r.Key] = string.Empty;
					}
				}

                // A member with no saved filter gets every event type listed and switched off. An
                // existing filter is left as is.
                if (Person.eventTypeFilter.Count == 0)
                    Person.eventTypeFilter = new Dictionary<EventType, bool>()
                    {
                        { EventType.Nightlife, false },
                        { EventType.PerformingArts, false },
                        { EventType.Art, false },
                        { EventType.Dining, false },
                        { EventType.Educational, false },
                        { EventType.Literary, false },
                        { EventType.Volunteer, false },
                        { EventType.Networking, false },
                        { EventType.FamilyFriendly, false },
                        { EventType.Rally, false },
                        { EventType.Athletics, false },
                        { EventType.Outdoors, false },
                        { EventType.Pets, false },
                        { EventType.Festival, false },
                        { EventType.Other, false }
                    };
				Person.Profile = prof;
				// The profile and filter are saved to the backend before push registration, so a
				// failed update stops the device from being registered.
				await Person.Update();

                // update so that it now has us as a linked device
                Gcm.Client.GcmClient.CheckDevice(this);
                Gcm.Client.GcmClient.CheckManifest(this);
                Gcm.Client.GcmClient.Register(this, GcmBroadcastReceiver.SENDER_IDS);
			}
                

            
            GetDirectoryForPictures();
            
            try
            {
                // This try only catches failures raised before the download's first await, such as
                // Person or Picture being null after a failed login. SaveProfPic is async void and
                // is not awaited, so a failed download is not caught here and ProfilePicture may
                // still be null when InitSession returns.
                SaveProfPic(Person.Picture.DownloadUrl);               
            }
            catch
            {
                //try block to catch any exceptions when attempting to save the picture
            }

            // save prompts again to be safe
            SaveTweetPrompts();

            //save page
            PageSaver = 1;

            // return if we logged in 
            return success;
        }

        /// <summary>
        /// Inits the session.
        /// </summary>
        /// <returns>The session.</returns>
        /// <param name="p">A person</param>
        public async Task<bool> RegisterAndInitSession(Caldalor.Core.Person p)
		{
            this.InitKinvey();
            await p.Register();
          
            // InitSession trims both values, so a password registered with surrounding spaces will
            // not match at login.
            return await InitSession(p.Username, p.Password);
		}

        /// <summary>
        /// Saves the tweet prompts.
        /// </summary>
        private void SaveTweetPrompts()
        {
            TweetQuestions = new ProfileQuestionType[]
            {
                 ProfileQuestionType.MyLife,
                ProfileQuestionType.InTenYears,
                ProfileQuestionType.LiveWithout,
                ProfileQuestionType.GoodAt,
                ProfileQuestionType.BadAt,
                ProfileQuestionType.Hobbies,
                ProfileQuestionType.IdealType,
                ProfileQuestionType.GirlfriendLike,
                ProfileQuestionType.IdealDay,
                ProfileQuestionType.NoticeMeFor,
                ProfileQuestionType.JuicyFact,
                ProfileQuestionType.FavoriteSpots
            };
        }

        /// <summary>
        /// Gets the directory for pictures.
        /// </summary>
        private void GetDirectoryForPictures()
        {
            // The folder is resolved once per process. Later sessions reuse it.
            if (PhotoDir != null) return;
            // initial directory to save pictures to

            PhotoDir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(
                Android.OS.Environment.DirectoryPictures), "CaldaLor");

            if (!PhotoDir.Exists())
            {
                // Mkdirs also creates missing parent folders. Its result is not checked, so
                // PhotoDir may still not exist.
                PhotoDir.Mkdirs();
            }

        }

        /// <summary>
        /// Login the specified user with username and password
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        async Task<bool> LoginUser(string username, string password)
        {
            try
            {
                // Runs only after LogInAsync finishes. If the login faulted, reading Result
                // rethrows here, the awaited continuation fails, and the outer catch returns false
                // with Person left unset.
                Action<Task<Person>> fx = (person) =>
                {
                    Person = person.Result;
                    
                        Person.LastActive = DateTime.Now.ToString("D");

                    
                        Person.LastUpdate = DateTime.Now;
                    this.password = password;
                    uname = username;


                    System.Console.WriteLine("Logged in kinvey user");
                };

                // get ourselves as a person
                await Person.LogInAsync(username.Trim(), password.Trim()).ContinueWith(fx);


                //store our list event IDs
                foreach (var e in await Person.Events())
                {
                    // A HashSet ignores duplicate IDs.
                    EventIDRolodex.Add(e.Id);
                }

                //get all our favorited ids
                foreach (var fav in await Person.Favorites())
                {
                    try
                    {
                        // A favourite whose target is missing throws here and is skipped, so one
                        // bad record does not abort the whole login.
                        FavoritesIDRolodex.Add(fav.To.Value.Id);
                    }
                    catch { }
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            return false;
        }

        /// <summary>
        /// Saves the profile pic.
        /// </summary>
        async void SaveProfPic(string url)
        {
            ProfilePicture = await ImageService.DownloadBitmapAsync(url);
        }

        /// <summary>
        /// Logs the out and clear info.
        /// </summary>
        public void LogOutAndClearInfo()
        {
            if (Person != null) {
                Person.LogOut();
                Person = null;
            }
            EventIDRolodex.Clear();
            FavoritesIDRolodex.Clear();
            // Stored credentials are cleared even when no one is logged in.
            KeychainService.ClearCredentials(Android.App.Application.Context);
        }

        /// <summary>
        /// Flashes the user.
        /// </summary>
        public async Task FlashUser()
        {
            Action<Task<Person>> fx = (person) =>
            {
                Person = person.Result;
                System.Console.WriteLine("Logged in kinvey user");
            };

            // Person must be non-null here. The stored uname and password are reused to log the
            // same member back in.
            Person.LogOut();
            Person = null;
           
            // login the user, await the result.
            await Person.LogInAsync(uname, password).ContinueWith(fx);

        }
        
    }
}
