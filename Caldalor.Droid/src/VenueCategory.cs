using System;

namespace Caldalor.Droid
{
	/// <summary>
	/// A venue's kind. UserHelpers parses it from a Google Places type, so the members are spelled
	/// as those types are; a type that is not listed here gives Food.
	/// </summary>
	public enum VenueCategory
	{
		Food,
		bar,
		cafe,
		restaurant,
		bakery,
		meal_takeaway,
		night_club,
		park,
		museum,
		art_gallery,
		library,
		book_store,
		movie_theater,
		bowling_alley,
		amusement_park,
		stadium,
		gym,
		zoo,
		shopping_mall,
		university
	}
}
