using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kinvey.Core;
namespace Caldalor.Core
{
    /// <summary>
    /// Model class representing a 'message' object that can be stored in the Kinvey collection '/appdata/<app-key>/message/'
    /// </summary>
    [KinveyCollectionAttribute("message")]
    public class Message : WmObject<Message>
    {
        /// <summary>
        /// Backing field for To, so that every assignment to To goes through the setter that
        /// rebuilds the access control list.
        /// </summary>
        private KinveyReference<Person> _to;
        /// <summary>
        /// Getter-only with no setter, so a value of 1 is always serialized and a value read from
        /// storage is not kept on this instance.
        /// </summary>
        private ushort _version = 1;

        public Message()
        {
            // Local time of the creating machine, not UTC, so records made on devices in different
            // time zones are not directly comparable.
            this.When = DateTime.Now;
            this.Seen = false;
            this.Archived = false;
        }

        /// <summary>
        /// 'version' field designed for use with a KinveyDataMigration
        /// </summary>
        [JsonProperty("version")]
        public ushort Version
        {
            get
            {
                return _version;
            }
        }

        /// <summary>
        /// The 'from' field represents the sending person. 
        /// NOTE: Only configure this as read-only for end-user Kinvey SDK instances if you have ACL turned on.
        /// </summary>
        [JsonProperty("from")]
        public KinveyReference<Person> From { get; set; }

        /// <summary>
        /// The 'to' field represents the recieving person.
        /// Using this field gives specific ACL access to the recipient. 
        /// NOTE: Only configure this as read-only for end-user Kinvey SDK instances if you have ACL turned on.
        /// 
        /// </summary>
        [JsonProperty("to")]
        public KinveyReference<Person> To {
            get { return _to; }
            set {
                _to = value;
                // A new access control object replaces any earlier one, so reassigning To drops
                // the previous recipient's rights and gives them only to the new one.
                KinveyAccessControl = new KinveyAccessControl();
                // A null recipient gets nobody on the lists.
                ICollection<string> userList = value == null ? new List<string>() : new List<string>() { value.Id };
                // The same list instance backs both WriteUsers and ReadUsers, so a change made
                // through one is seen through the other.
                KinveyAccessControl.WriteUsers = userList;
                KinveyAccessControl.ReadUsers = userList;
            }
        }
        /// <summary>
        /// The 'body' field represents the Message content
        /// </summary>
        [JsonProperty("body")]
        public string Body { get; set; }

        /// <summary>
        /// The 'when' field represents the date/time when the message was created
        /// </summary>
        [JsonProperty("when")]
        public DateTime When { get; set; }

        /// <summary>
        /// The 'seen' field represents when a message has been viewed by a recipient
        /// </summary>
        [JsonProperty("seen")]
        public bool Seen { get; set; }

        /// <summary>
        /// The 'archived' field represents if a message has been marked as archived, so that it's hidden from view
        /// </summary>
        [JsonProperty("archived")]
        public bool Archived { get; set; }

        /// <summary>
        /// Event - if specified - will take precedence over <see cref="From" /> when displaying the message sender to an end user
        /// </summary>
        [JsonProperty("from_event")]
        public Event Event_From { get; set; }

        /// <summary>
        /// a boolean value representing if the sender of this message no longer wants it - RE Kinvey requirements for a messaging system requiring sender/recipient toggling functionality
        /// </summary>
        [JsonProperty("deleted_by_sender")]
        public bool DeletedBySender { get; set; }

        /// <summary>
        /// a boolean value representing if the recipient of this message no longer wants it - RE Kinvey requirements for a messaging system requiring sender/recipient toggling functionality
        /// </summary>
        [JsonProperty("deleted_by_recipient")]
        public bool DeletedByRecipient { get; set; }

        /// <summary>
        /// The messages between the signed-in person and the other person, either way, that the
        /// signed-in person has not deleted, newest first
        /// </summary>
        public static async Task<IEnumerable<Message>> FetchMyMessages(string otherPersonId)
        {
            var me = new KinveyReference<Person>() { Id = KinveyFactory.GetUserService().CurrentUser.Id };
            var other = new KinveyReference<Person>() { Id = otherPersonId };
            var query = new KinveyQuery<Message>();
            var messages = await All(ConstraintJoins.Or(new[] {
                ConstraintJoins.And(new[] {
                    query.Constrain(m => m.From, me),
                    query.Constrain(m => m.To, other),
                    query.Constrain(m => m.DeletedBySender, Is.NotEqualTo(true)) }),
                ConstraintJoins.And(new[] {
                    query.Constrain(m => m.From, other),
                    query.Constrain(m => m.To, me),
                    query.Constrain(m => m.DeletedByRecipient, Is.NotEqualTo(true)) })
            }));
            return messages.OrderByDescending(m => m.When).ToList();
        }

        /// <summary>
        /// Deletes the message for the given person only: the sender's or the recipient's flag is
        /// set and the message is updated, so the other side keeps it
        /// </summary>
        public async Task<string> Delete(string personId)
        {
            if (From != null && From.Id == personId)
                DeletedBySender = true;
            if (To != null && To.Id == personId)
                DeletedByRecipient = true;
            return await Update();
        }
    }
}
