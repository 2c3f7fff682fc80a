// Stand-in for the Kinvey client library and its hosted backend: queries on a collection, the
// operators that the app's models use, and paging. They are evaluated on the stored records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Kinvey.Core
{
    /// <summary>A condition on the records of T; a record matches when Matches is true.</summary>
    public class KinveyConstraints<T>
    {
        internal Func<T, bool> Matches = t => true;

        /// <summary>Set by a Near condition: the records come back nearest first.</summary>
        internal Func<T, double> Distance;
    }

    /// <summary>An empty query matches every record; Constrain builds conditions on a field.</summary>
    public class KinveyQuery<T> : KinveyConstraints<T>
    {
        /// <summary>
        /// The field must equal the value (a reference or record by its id), or, when the value
        /// is one of the Is conditions, meet it.
        /// </summary>
        public KinveyConstraints<T> Constrain<TField>(Expression<Func<T, TField>> field, object value)
        {
            var read = field.Compile();
            var condition = value as Is ?? Is.EqualTo(value);
            var constraint = new KinveyConstraints<T>();
            constraint.Matches = t => condition.Test(read(t));
            if (condition.Center != null)
                constraint.Distance = t => condition.Center.KilometresTo((KinveyLocation)(object)read(t));
            return constraint;
        }
    }

    /// <summary>Joins conditions on the same collection.</summary>
    public static class ConstraintJoins
    {
        public static KinveyConstraints<T> And<T>(IEnumerable<KinveyConstraints<T>> constraints)
        {
            var all = constraints.ToList();
            return new KinveyConstraints<T>
            {
                Matches = t => all.All(c => c.Matches(t)),
                Distance = all.Select(c => c.Distance).FirstOrDefault(d => d != null)
            };
        }

        public static KinveyConstraints<T> Or<T>(IEnumerable<KinveyConstraints<T>> constraints)
        {
            var all = constraints.ToList();
            return new KinveyConstraints<T> { Matches = t => all.Any(c => c.Matches(t)) };
        }
    }

    /// <summary>Paging of a read.</summary>
    public class KinveyModifiers<T>
    {
        public int Limit { get; set; }

        public int Skip { get; set; }
    }

    /// <summary>
    /// The conditions a field can be given besides equality. A field that holds a list meets
    /// In when any of its items is among the values.
    /// </summary>
    public class Is
    {
        internal Func<object, bool> Test;
        internal KinveyLocation Center;

        public static Is NotEqualTo(object value)
        {
            return new Is { Test = field => !Same(field, value) };
        }

        public static Is In(IEnumerable values)
        {
            var set = values.Cast<object>().Select(Normalize).ToList();
            return new Is { Test = field => Items(field).Any(item => set.Contains(Normalize(item))) };
        }

        public static Is NotIn(IEnumerable values)
        {
            var isIn = In(values);
            return new Is { Test = field => !isIn.Test(field) };
        }

        public static Is GreaterThan(object value)
        {
            return new Is { Test = field => field != null && Compare(field, value) > 0 };
        }

        public static Is LessThanOrEqualTo(object value)
        {
            return new Is { Test = field => field != null && Compare(field, value) <= 0 };
        }

        /// <summary>A location field within the distance of the point; nearest come first.</summary>
        public static Is Near(KinveyLocation point, double maxKilometres)
        {
            return new Is
            {
                Center = point,
                Test = field => field is KinveyLocation l && l.Count == 2 && point.KilometresTo(l) <= maxKilometres
            };
        }

        internal static Is EqualTo(object value)
        {
            return new Is { Test = field => Same(field, value) };
        }

        static bool Same(object field, object value)
        {
            return Equals(Normalize(field), Normalize(value));
        }

        static int Compare(object field, object value)
        {
            return Comparer.Default.Compare(Normalize(field), Normalize(value));
        }

        static IEnumerable<object> Items(object field)
        {
            if (field == null)
                return Enumerable.Empty<object>();
            if (field is IEnumerable list && !(field is string))
                return list.Cast<object>();
            return new[] { field };
        }

        /// <summary>References and records compare by id, enums and numbers by value.</summary>
        static object Normalize(object value)
        {
            if (value is IKinveyReference reference)
                return reference.Id;
            if (value is KinveyObject record)
                return record.Id;
            if (value is Enum)
                return Convert.ToDouble(Convert.ToInt64(value));
            if (value is IConvertible && !(value is string) && !(value is DateTime) && !(value is bool))
                return Convert.ToDouble(value);
            return value;
        }
    }
}
