// Stand-in for the Kinvey client library and its hosted backend: the value types a record can
// hold (a reference to another record, a reference to an uploaded file, a point on the map).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace Kinvey.Core
{
    /// <summary>A reference stored as collection and id; Value is filled when the record is read.</summary>
    public class KinveyReference<T> : IKinveyReference where T : KinveyObject
    {
        public KinveyReference()
        {
        }

        public KinveyReference(T value)
        {
            Id = value.Id;
            Value = value;
        }

        [JsonProperty("_type")]
        internal string Type { get { return "KinveyRef"; } }

        [JsonProperty("_collection")]
        internal string Collection { get { return Backend.CollectionOf(typeof(T)); } }

        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonIgnore]
        public T Value { get; set; }

        Type IKinveyReference.ValueType { get { return typeof(T); } }

        void IKinveyReference.SetValue(object value)
        {
            Value = (T)value;
        }
    }

    interface IKinveyReference
    {
        string Id { get; }
        Type ValueType { get; }
        void SetValue(object value);
    }

    /// <summary>A reference to an uploaded file; DownloadUrl is filled when the record is read.</summary>
    public class KinveyFileReference
    {
        [JsonProperty("_type")]
        internal string Type { get { return "KinveyFile"; } }

        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonIgnore]
        public string DownloadUrl { get; set; }
    }

    /// <summary>A point stored as [longitude, latitude].</summary>
    public class KinveyLocation : List<double>
    {
        public KinveyLocation()
        {
        }

        public KinveyLocation(double[] longitudeLatitude) : base(longitudeLatitude)
        {
        }

        public double Longitude { get { return this[0]; } }

        public double Latitude { get { return this[1]; } }

        /// <summary>Great-circle distance in kilometres.</summary>
        internal double KilometresTo(KinveyLocation other)
        {
            const double radius = 6371.0;
            double rad = Math.PI / 180;
            double dLat = (other.Latitude - Latitude) * rad;
            double dLon = (other.Longitude - Longitude) * rad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Latitude * rad) * Math.Cos(other.Latitude * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * radius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
