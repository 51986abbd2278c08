using System;
using System.ComponentModel;
using System.Reflection;

namespace BraroTor.Helpers
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's [Description], or null when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? null : attribute.Description;
        }
    }
}
