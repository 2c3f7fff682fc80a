using System;
using Kinvey.Core;
using Newtonsoft.Json;

namespace Caldalor.Core
{
    /// <summary>
    /// Model class representing an 'attendee' object that can be stored in the Kinvey collection '/appdata/<app-key>/attendee/'
    /// </summary>
    [KinveyCollectionAttribute("attendee")]
    public class Attendee : WmObject<Attendee>
    {
        /// <summary>
        /// Getter-only, so a value of 1 is always serialized, as with Message.Version.
        /// </summary>
        private UInt16 _version = 1;

        public Attendee() : base() { }

        [JsonProperty("version")]
        public UInt16 Version
        {
            get { return _version; }
        }

        [JsonProperty("person")]
        public KinveyReference<Person> Person { get; set; }

        [JsonProperty("event")]
        public KinveyReference<Event> Event { get; set; }

        /// <summary>
        /// A soft flag: the record stays stored and keeps showing up in reads unless a query
        /// filters on this field.
        /// </summary>
        [JsonProperty("archived")]
        public bool Archived { get; set; }

        /// <summary>
        /// Marks this attendee as archived.
        /// </summary>
        public void Archive()
        {
            // Changes only this local instance; Update must be called afterwards to store the
            // change.
            Archived = true;
        }
    }
}
