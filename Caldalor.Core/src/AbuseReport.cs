/*
 * Serializable abuse report tagged with the abuse collection, holding a fixed schema version, who
 * reported (a plain string, unlike the person reference in Target), whom and why.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Kinvey.Core;

namespace Caldalor.Core
{
    [KinveyCollection("abuse")]
    public class AbuseReport : WmObject<AbuseReport>
    {
        ushort _version = 1;
        [JsonProperty("version")]
        public ushort Version
        {
            get { return _version; }
        }

        [JsonProperty("from")]
        public String From { get; set; }

        [JsonProperty("target")]
        public KinveyReference<Person> Target { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
    }
}
