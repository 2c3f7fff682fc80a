/*
 * Maps an event record to the "event" collection through Newtonsoft property names. It loads the
 * event's attendees with a server query and splits its length in minutes into hours and minutes.
 * Archive only sets a flag in memory, and the change is stored when the event is saved.
 */
using Kinvey.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caldalor.Core
{
    [KinveyCollection("event")]
    public class Event : WmObject<Event>
    {
        /// <summary>
        /// Nothing in the class assigns _version, so Version is written as 1 for every event.
        /// </summary>
        private ushort _version = 1;

        public Event()
        {
            // This is set in local time. When JSON is read, Newtonsoft runs this constructor first
            // and then overwrites Created if the document contains it.
            Created = DateTime.Now;
        }

        [JsonProperty("version")]
        public ushort Version { get { return _version; } }

        [JsonProperty("title")]
        public String Title { get; set; }

        [JsonProperty("description")]
        public String Description { get; set; }

        [JsonProperty("cost")]
        public String Cost { get; set; }

        [JsonProperty("location")]
        public String LocationName { get; set; }

        [JsonProperty(PropertyName = "_geoloc")]
        public KinveyLocation Location { get; set; }        

        [JsonProperty("when")]
        public DateTime When { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("duration")]
        public uint Duration { get; set; }

        /// <summary>
        /// The "attendees" value can be read from JSON but is never written; "attendee_count" is
        /// the field that gets sent.
        /// </summary>
        [JsonProperty("attendees")]
        public int AttendeeCount { get; set; }

        [JsonProperty("attendee_count")]
        public uint Attendee_Count { get; set; }        

        [JsonProperty(PropertyName = "pictures")]
        public List<KinveyFileReference> Pictures { get; set; }

        [JsonProperty("type")]
        public EventType EventType { get; set; }

        [JsonProperty("restriction")]
        public Restrictions Restriction { get; set; }

        [JsonProperty("website")]
        public String Website { get; set; }
        
        [JsonProperty("archived")]
        public Boolean Archived { get; set; }

        /// <summary>
        /// Newtonsoft calls ShouldSerialize plus the property name before writing that property, so
        /// returning false drops AttendeeCount from the output.
        /// </summary>
        public bool ShouldSerializeAttendeeCount()
        {
            return false;
        }

        /* Doesn't save to the backend until event is saved */
        public void Archive()
        {
            this.Archived = true;
        }

        /* Getting attendees from an event should be a property */
        /* However, because it is a REST call, I decided to make it an explicit method call */
        public async Task<List<Attendee>> Attendees(KinveyModifiers<Attendee> pagination = null)
        {
            /* Query to select attendees related to this event */
            var query = new KinveyQuery<Attendee>();
            // Matches attendees whose Event field references this event.
            var eventConstraint = query.Constrain(g => g.Event, new KinveyReference<Event>(this));

            /* Query to select non-archived attendees */
            var notArchivedQuery = new KinveyQuery<Attendee>();
            var notArchivedConstraint = notArchivedQuery.Constrain(g => g.Archived, Is.NotEqualTo(true));

            // Both constraints must hold, so the server returns only non-archived attendees of
            // this event.
            var joined_constraints = ConstraintJoins.And(new[] { eventConstraint, notArchivedConstraint });

            var attendees = pagination == null ? await WmObject<Attendee>.All(joined_constraints) : await WmObject<Attendee>.All(joined_constraints, pagination);

            var list = new List<Attendee>();

            foreach (var attendee in attendees)
            {
                // The archived check is repeated on the returned items, so the list holds only
                // attendees whose Archived is false, whatever the query returns.
                if (!attendee.Archived)
                    list.Add(attendee);
            }

            return list;
        }

        [JsonIgnore]
        public Dictionary<int, double> DurationFormatted
        {
            get
            {
                var results = new Dictionary<int, double>();

                // A zero duration gives null rather than an empty dictionary, so callers must
                // check for null.
                if (this.Duration == 0)
                {
                    return null;
                }
                else
                {
                    var remaining_minutes = this.Duration;
                    // Key 0 holds whole hours and key 1 the leftover minutes. 135 gives {0:2,
                    // 1:15}, 45 gives {0:0, 1:45}, and 120 gives only {0:2}, because key 1 is set
                    // only when minutes remain.
                    var hours = (uint)Math.Floor((double)this.Duration / 60);

                    results[0] = hours;

                    var sb = new System.Text.StringBuilder();

                    if (hours > 0)
                    {
                        sb.AppendFormat("{0} hour{1} ", hours, hours > 1 ? "s" : String.Empty);
                        remaining_minutes -= (hours * 60);
                    }

                    if (remaining_minutes > 0)
                    {
                        sb.AppendFormat("{0} minute{1} ", remaining_minutes, remaining_minutes > 1 ? "s" : String.Empty);
                        results[1] = remaining_minutes;
                    }
                }

                return results;
            }
        }
    }
}
