using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kinvey.Core;
using Newtonsoft.Json;

namespace Caldalor.Core
{
    /// <summary>
    /// A member: the record of the backend's user collection, so its Id is the user's id. It holds
    /// the member's answers, choices and search settings, and the calls that act for the member.
    /// </summary>
    [KinveyCollection("user")]
    public class Person : WmObject<Person>
    {
        /// <summary>
        /// Getter-only like the other models; version 5 records carry LastUpdate, which the people
        /// list shows as the online mark.
        /// </summary>
        private ushort _version = 5;

        private static IKinveyUserService userService = KinveyFactory.GetUserService();

        public Person() : base()
        {
            Created = DateTime.Now;
            Profile = new Profile();
            WhenYouSeeMe = new WhenYouSeeMe();
            SexualPreference = new Dictionary<SexualPreference, bool>();
            SexualPreferenceFilter = new Dictionary<SexualPreference, bool>();
            LookingFor = new Dictionary<lookingForOpt, bool>();
            LookingForFilter = new Dictionary<lookingForOpt, bool>();
            eventTypeFilter = new Dictionary<EventType, bool>();
            ProfilePictures = new KinveyFileReference[4];
        }

        [JsonProperty("version")]
        public ushort Version { get { return _version; } }

        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>Used to sign up and sign in; never stored with the record.</summary>
        [JsonIgnore]
        public string Password { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("birthday")]
        public DateTime Birthday { get; set; }

        [JsonProperty("heard_about")]
        public string HeardAbout { get; set; }

        [JsonProperty("profile")]
        public Profile Profile { get; set; }

        [JsonProperty("when_you_see_me")]
        public WhenYouSeeMe WhenYouSeeMe { get; set; }

        [JsonProperty("sexual_preference")]
        public Dictionary<SexualPreference, bool> SexualPreference { get; set; }

        [JsonProperty("sexual_preference_filter")]
        public Dictionary<SexualPreference, bool> SexualPreferenceFilter { get; set; }

        /// <summary>The identities switched on in SexualPreference, which other members' filters match.</summary>
        [JsonProperty("sexual_preference_query")]
        public SexualPreference[] SexualPreferenceQuery { get; set; }

        [JsonProperty("looking_for")]
        public Dictionary<lookingForOpt, bool> LookingFor { get; set; }

        [JsonProperty("looking_for_filter")]
        public Dictionary<lookingForOpt, bool> LookingForFilter { get; set; }

        /// <summary>The choices switched on in LookingFor, which other members' filters match.</summary>
        [JsonProperty("looking_for_query")]
        public lookingForOpt[] LookingForQuery { get; set; }

        [JsonProperty("relationship_status")]
        public RelationshipStatus RelationshipStatus { get; set; }

        [JsonProperty("event_type_filter")]
        public Dictionary<EventType, bool> eventTypeFilter { get; set; }

        [JsonProperty("picture")]
        public KinveyFileReference Picture { get; set; }

        [JsonProperty("picture_thumb")]
        public KinveyFileReference PictureThumb { get; set; }

        [JsonProperty("profile_pictures")]
        public KinveyFileReference[] ProfilePictures { get; set; }

        [JsonProperty("_geoloc")]
        public KinveyLocation Location { get; set; }

        [JsonProperty("zip_geoloc")]
        public KinveyLocation ZipGeoLocation { get; set; }

        [JsonProperty("zip")]
        public string Zip { get; set; }

        [JsonProperty("hide_location")]
        public bool HideLoc { get; set; }

        [JsonProperty("hide_age")]
        public bool HideAge { get; set; }

        [JsonProperty("use_location")]
        public bool useLocation { get; set; }

        [JsonProperty("photos_only")]
        public bool PhotosOnly { get; set; }

        [JsonProperty("age_pref_low")]
        public int agePrefLow { get; set; }

        [JsonProperty("age_pref_high")]
        public int agePrefHigh { get; set; }

        /// <summary>Miles.</summary>
        [JsonProperty("people_distance")]
        public int peopleDistance { get; set; }

        /// <summary>Kilometres.</summary>
        [JsonProperty("event_distance")]
        public int eventDistance { get; set; }

        [JsonProperty("people_by_nearest")]
        public bool peopleByNearest { get; set; }

        [JsonProperty("events_by_popularity")]
        public bool eventsByPopularity { get; set; }

        [JsonProperty("last_active")]
        public string LastActive { get; set; }

        [JsonProperty("last_update")]
        public DateTime LastUpdate { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        /// <summary>
        /// Signs in and reads the member's record.
        /// </summary>
        /// <exception cref="KinveyServiceException">A wrong password or an unknown user.</exception>
        public static async Task<Person> LogInAsync(string username, string password)
        {
            var user = await userService.LogIn(username, password);
            var person = await Read(user.Id);
            person.Password = password;
            return person;
        }

        /// <summary>
        /// Creates the account from Username, Password and Email, then stores this record under
        /// the account's id.
        /// </summary>
        public async Task Register()
        {
            var user = await userService.SignUp(Username, Password, Email);
            Id = user.Id;
            await Update();
        }

        public void LogOut()
        {
            userService.LogOut();
        }

        public async Task ResetPassword()
        {
            await userService.ResetPassword(Username);
        }

        /// <summary>
        /// The events the member attends, through their not-archived Attendee records.
        /// </summary>
        public async Task<IEnumerable<Event>> Events(KinveyModifiers<Attendee> pagination = null)
        {
            var query = new KinveyQuery<Attendee>();
            var mine = ConstraintJoins.And(new[] {
                query.Constrain(a => a.Person, new KinveyReference<Person>(this)),
                query.Constrain(a => a.Archived, Is.NotEqualTo(true))
            });
            var attendees = await Attendee.All(mine, pagination ?? new KinveyModifiers<Attendee>());
            return attendees.Where(a => a.Event.Value != null).Select(a => a.Event.Value).ToList();
        }

        /// <summary>
        /// The member's not-archived favorites, each with To resolved.
        /// </summary>
        public async Task<IEnumerable<Favorite>> Favorites()
        {
            var query = new KinveyQuery<Favorite>();
            return await Favorite.All(ConstraintJoins.And(new[] {
                query.Constrain(f => f.From, new KinveyReference<Person>(this)),
                query.Constrain(f => f.Archived, Is.NotEqualTo(true))
            }));
        }

        /// <summary>
        /// How many messages to the member they have neither seen nor deleted.
        /// </summary>
        public async Task<int> GetUnreadMessages()
        {
            var query = new KinveyQuery<Message>();
            return await Message.Count(ConstraintJoins.And(new[] {
                query.Constrain(m => m.To, new KinveyReference<Person>(this)),
                query.Constrain(m => m.Seen, Is.NotEqualTo(true)),
                query.Constrain(m => m.DeletedByRecipient, Is.NotEqualTo(true))
            }));
        }

        /// <summary>
        /// The newest message of each conversation the member is in, newest first; a
        /// conversation whose newest message the member deleted is left out.
        /// </summary>
        public async Task<IEnumerable<Message>> ShowThreads()
        {
            var query = new KinveyQuery<Message>();
            var me = new KinveyReference<Person>(this);
            var messages = await Message.All(ConstraintJoins.Or(new[] {
                query.Constrain(m => m.From, me),
                query.Constrain(m => m.To, me)
            }));
            return messages
                .GroupBy(m => m.From.Id == Id ? m.To.Id : m.From.Id)
                .Select(thread => thread.OrderByDescending(m => m.When).First())
                .Where(m => !(m.From.Id == Id ? m.DeletedBySender : m.DeletedByRecipient))
                .OrderByDescending(m => m.When)
                .ToList();
        }

        /// <summary>
        /// The people the member's settings let through: within peopleDistance miles of their
        /// Location (of ZipGeoLocation when useLocation is off), of an age in the preferred range,
        /// with a picture when PhotosOnly, of an identity and a looking-for choice of the filters
        /// when any is chosen; never the member nor the people they blocked.
        /// </summary>
        public async Task<KinveyConstraints<Person>> GetPeopleConstraints()
        {
            var query = new KinveyQuery<Person>();
            var constraints = new List<KinveyConstraints<Person>>();

            var blockQuery = new KinveyQuery<Block>();
            var blocks = await Block.All(ConstraintJoins.And(new[] {
                blockQuery.Constrain(b => b.From, new KinveyReference<Person>(this)),
                blockQuery.Constrain(b => b.Archived, Is.NotEqualTo(true))
            }));
            var excluded = blocks.Select(b => b.Target.Id).ToList();
            excluded.Add(Id);
            constraints.Add(query.Constrain(p => p.Id, Is.NotIn(excluded)));

            var center = useLocation ? Location : ZipGeoLocation;
            if (center != null)
                constraints.Add(query.Constrain(p => p.Location, Is.Near(center, peopleDistance * 1.609344)));

            var today = DateTime.Today;
            constraints.Add(query.Constrain(p => p.Birthday, Is.LessThanOrEqualTo(today.AddYears(-agePrefLow))));
            constraints.Add(query.Constrain(p => p.Birthday, Is.GreaterThan(today.AddYears(-(agePrefHigh + 1)))));

            if (PhotosOnly)
                constraints.Add(query.Constrain(p => p.Picture, Is.NotEqualTo(null)));

            var identities = SexualPreferenceFilter.Where(f => f.Value).Select(f => f.Key).ToList();
            if (identities.Count > 0)
                constraints.Add(query.Constrain(p => p.SexualPreferenceQuery, Is.In(identities)));

            var lookingFor = LookingForFilter.Where(f => f.Value).Select(f => f.Key).ToList();
            if (lookingFor.Count > 0)
                constraints.Add(query.Constrain(p => p.LookingForQuery, Is.In(lookingFor)));

            return ConstraintJoins.And(constraints);
        }

        /// <summary>
        /// The events within eventDistance kilometres, of the types switched on in
        /// eventTypeFilter (of every type when none is), not archived.
        /// </summary>
        public KinveyConstraints<Event> GetEventConstraints()
        {
            var query = new KinveyQuery<Event>();
            var constraints = new List<KinveyConstraints<Event>>();

            var center = useLocation ? Location : ZipGeoLocation;
            if (center != null)
                constraints.Add(query.Constrain(e => e.Location, Is.Near(center, eventDistance)));

            var types = eventTypeFilter.Where(f => f.Value).Select(f => f.Key).ToList();
            if (types.Count > 0)
                constraints.Add(query.Constrain(e => e.EventType, Is.In(types)));

            constraints.Add(query.Constrain(e => e.Archived, Is.NotEqualTo(true)));

            return ConstraintJoins.And(constraints);
        }

        /// <summary>
        /// "First name, age", or the first name alone when the member hides their age.
        /// </summary>
        public string GetNameAgeString()
        {
            if (HideAge)
                return FirstName;

            var today = DateTime.Today;
            var age = today.Year - Birthday.Year;
            if (Birthday.Date > today.AddYears(-age))
                age--;
            return String.Format("{0}, {1}", FirstName, age);
        }

        /// <summary>
        /// The address of the member's picture (of its thumbnail when asked and there is one), or
        /// null when they have none.
        /// </summary>
        public string GetDefaultPic(bool thumb)
        {
            if (thumb && PictureThumb != null && PictureThumb.DownloadUrl != null)
                return PictureThumb.DownloadUrl;
            return Picture == null ? null : Picture.DownloadUrl;
        }

        /// <summary>
        /// The addresses of the member's pictures as the picture editor shows them: the picture
        /// in the first slot when there is one, then the other slots that hold a picture.
        /// </summary>
        public List<string> GetValidPicList()
        {
            var pictures = new List<string>();
            var slots = ProfilePictures.AsEnumerable();
            if (!String.IsNullOrEmpty(GetDefaultPic(false)))
            {
                pictures.Add(GetDefaultPic(false));
                slots = slots.Skip(1);
            }
            pictures.AddRange(slots.Where(p => p != null && p.DownloadUrl != null).Select(p => p.DownloadUrl));
            return pictures;
        }
    }
}
