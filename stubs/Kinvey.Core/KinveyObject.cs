// Stand-in for the Kinvey client library and its hosted backend: the base of every stored
// record, its access list and the attribute that names its collection.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Kinvey.Core
{
    /// <summary>Names the backend collection a model class is stored in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class KinveyCollectionAttribute : Attribute
    {
        public KinveyCollectionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>A stored record: its id and its access control list.</summary>
    public class KinveyObject
    {
        [JsonProperty("_id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("_acl", NullValueHandling = NullValueHandling.Ignore)]
        public KinveyAccessControl KinveyAccessControl { get; set; }
    }

    /// <summary>
    /// The creator is set by the backend; a record with a read list is returned only to its
    /// creator and to the users on that list.
    /// </summary>
    public class KinveyAccessControl
    {
        [JsonProperty("creator", NullValueHandling = NullValueHandling.Ignore)]
        public string Creator { get; set; }

        [JsonProperty("r", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<string> ReadUsers { get; set; }

        [JsonProperty("w", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<string> WriteUsers { get; set; }
    }

    /// <summary>What the backend answers with when a request fails.</summary>
    public class KinveyServiceException : Exception
    {
        public KinveyServiceException(string message) : base(message)
        {
        }
    }
}
