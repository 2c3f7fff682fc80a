/*
 * Defines the option sets used by user profiles, where an enum member may carry a Display name as
 * its human-readable label, plus two enum-keyed dictionaries holding free-text answers per prompt.
 * Members without a Display attribute have no label text of their own. Enum values are numbered
 * from 0 in declaration order, so inserting or reordering members changes the number of every
 * later one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Kinvey.Core;
using Newtonsoft.Json;

namespace Caldalor.Core
{
    public enum ProfileQuestionType
    {
        [Display(Name = "What I'm doing with my life")]
        MyLife,
        [Display(Name = "Where I see myself in 10 years...")]
        InTenYears,
        [Display(Name = "I can't live without...")]
        LiveWithout,
        [Display(Name = "I'm really good at...")]
        GoodAt,
        [Display(Name = "I'm really bad at...")]
        BadAt,
        [Display(Name = "My hobbies are...")]
        Hobbies,
        [Display(Name = "My ideal type...")]
        IdealType,
        [Display(Name = "I love my girlfriend because...")]
        GirlfriendLike,
        [Display(Name = "My ideal day goes a little something like this...")]
        IdealDay,
        [Display(Name = "The first thing people notice about me...")]
        NoticeMeFor,
        [Display(Name = "One juicy fact that I'm willing to share...")]
        JuicyFact,
        [Display(Name = "Favorite hangout spots...")]
        FavoriteSpots
    }

    /// <summary>
    /// Maps each profile question to the user's answer; any question may have no entry.
    /// </summary>
    public class Profile : Dictionary<ProfileQuestionType, string> {
        public Profile() : base() {}

        /// <summary>
        /// Returns the stored answer, or an empty string when the question has no entry, so a
        /// missing key never yields null; a stored empty answer looks the same as a missing one.
        /// For example, on a new Profile, GetValueOrDefault(ProfileQuestionType.Hobbies) returns an
        /// empty string.
        /// </summary>
        public string GetValueOrDefault(ProfileQuestionType key) {
            string val;
            if(TryGetValue(key, out val)) {
                return val;
            } else {
                return String.Empty;
            }
        }
    }

    /// <summary>
    /// Same lookup rule as Profile, keyed by the WhenYouSeeMe prompts instead of profile questions.
    /// </summary>
    public class WhenYouSeeMe : Dictionary<WhenYouSeeMeType, string> {
        public WhenYouSeeMe() : base() {}

        public string GetValueOrDefault(WhenYouSeeMeType key) {
            string val;
            if(TryGetValue(key, out val)) {
                return val;
            } else {
                return String.Empty;
            }
        }
    }

    public enum WhenYouSeeMeType
    {
        [Display(Name = "Buy me a:")]
        BuyMe,
        [Display(Name = "Talk to me about:")]
        TalkAbout,
        [Display(Name = "Never mention:")]
        NeverSay,
        [Display(Name = "Make sure you have:")]
        HaveThis,
        [Display(Name = "Icebreaker idea:")]
        IceBreaker,
    }

    /// <summary>
    /// Most members carry no Display label, while the label on Bisexual repeats its own name.
    /// </summary>
    public enum SexualPreference
    {
        Lesbian,
        [Display(Name = "Bisexual")]
        Bisexual,
        Trans,
        Transman,
        Transwoman,
        Queer,
        Questioning,
        Intersex,
        GenderQueer,
        Pansexual,
        Asexual,
        Polyamorous,
        Other,
        [Display(Name = "No Answer")]
        NoAnswer,
        [Display(Name = "No Preference")]
        NoPreference
    }

    /// <summary>
    /// Only the first three members carry Display labels; hookups has none.
    /// </summary>
    public enum lookingForOpt
    {
        [Display(Name = "friendships")]
        Friendship,
        [Display(Name = "dating")]
        Dating,
        [Display(Name = "double dating")]
        doubleDating,
        hookups
    }

    public enum RelationshipStatus
    {
        Single,
        [Display(Name = "In a Relationship")]
        Relationship,
        [Display(Name = "It's Complicated")]
        Complicated,
        Poly,
        [Display(Name = "No Answer")]
        NoAnswer
    }

    public enum EventType
    {
        [Display(Name = "NightLife")]
        Nightlife,
        /// <summary>
        /// The label shown for PerformingArts is Music, not the member name.
        /// </summary>
        [Display(Name = "Music")]
        PerformingArts,
        Art,
        Dining,
        Educational,
        Literary,
        [Display(Name = "Volunteer")]
        Volunteer,
        Networking,
        [Display(Name = "Family Friendly")]
        FamilyFriendly,
        Rally,
        Athletics,
        Outdoors,
        Pets,
        Festival,
        Other
    }

    public enum Restrictions
    {
        [Display(Name = "18+")]
        Eighteen,
        [Display(Name = "21+")]
        TwentyOne,
        [Display(Name = "all ages")]
        AllAges,
    }
}
