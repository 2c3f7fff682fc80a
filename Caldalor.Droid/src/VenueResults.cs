/*
 * Types that Json.NET fills from a place search response: a results list whose entries hold a name
 * and a geometry.location with lat and lng.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Caldalor.Droid
{
    // JSON Object
    public class Venue 
    {
        public Venue ()
        {
        }
        /// <summary>
        /// The private setter is still filled during deserialization because the property carries
        /// JsonProperty; the same holds for the nested types below.
        /// </summary>
        [JsonProperty("results")]
        public List<VenueResults> results { get; private set; }

        // The first place of a search, as UserHelpers fills it in
        public string Title { get; set; }
        public string Location { get; set; }
        public string VenueId { get; set; }
        public VenueCategory Category { get; set; }
        public double Rating { get; set; }
    }

    public class VenueResults {
        public VenueResults ()
        {
        }
        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("geometry")]
        public VenueGeometry Location { get; private set; }
    }
    public class VenueGeometry {
        public VenueGeometry ()
        {
        }
        [JsonProperty("location")]
        public VenueLocation Coordinate { get; private set; }
    }

    // Class to hold the longitude and latitude
    public class VenueLocation {
        public VenueLocation ()
        {
        }
        [JsonProperty("lat")]
        public double Lat { get; private set; }
        [JsonProperty("lng")]
        public double Lng { get; private set; }
    }
}
