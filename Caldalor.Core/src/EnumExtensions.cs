/*
 * Returns the Name from an enum value's DisplayAttribute, or the value's plain name when there is
 * no attribute. First throws if no declared member has that name, as with an undefined number or a
 * combined flags value.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Caldalor.Core
{
    public static class EnumExtensions
    {
        public static string Description<T>(this T enumValue)
        {
            string label = Convert.ToString(enumValue);

            var typeInfo = typeof(T).GetTypeInfo();
            var memInfo = typeInfo.DeclaredMembers.Where(x => x.Name == label).First();
            var attribute = memInfo.GetCustomAttribute<DisplayAttribute>();

            if (attribute != null)
                { return attribute.Name; }
            else
                { return label; }
        }
    }

}
