/*
 * Records one person blocking another under the block collection, with both ends as person
 * references, a schema version and an archived flag that Archive sets.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Kinvey.Core;

namespace Caldalor.Core
{
    [KinveyCollection("block")]
    public class Block : WmObject<Block>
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

        [JsonProperty("target")]
        public KinveyReference<Person> Target { get; set; }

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
