/*
 * Records one person favoriting another under the favorite collection, with both ends as person
 * references, a schema version and an archived flag that Archive sets.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Kinvey.Core;

namespace Caldalor.Core
{
    [KinveyCollection("favorite")]
    public class Favorite : WmObject<Favorite>
    {
        /// <summary>
        /// There is no setter, so Version reports 1 for every instance.
        /// </summary>
        ushort _version = 1;
        [JsonProperty("version")]
        public ushort Version
        {
            get { return _version; }
        }

        [JsonProperty("from")]
        public KinveyReference<Person> From { get; set; }

        [JsonProperty("to")]
        public KinveyReference<Person> To { get; set; }

        [JsonProperty("archived")]
        public bool Archived { get; set; }

        /// <summary>
        /// Only sets the flag in memory; this method itself saves nothing.
        /// </summary>
        public void Archive()
        {
            Archived = true;
        }
    }
}
