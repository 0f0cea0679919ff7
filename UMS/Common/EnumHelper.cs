using System.ComponentModel;
using System.Reflection;
using UMS.EnumAttributes;

namespace UMS.Common
{
    public static class EnumHelper
    {
        /// <summary>The DBField attribute of a property, or null when it has none.</summary>
        public static DBFieldAttribute GetDBFieldAttribute(PropertyInfo property)
        {
            return property.GetCustomAttribute<DBFieldAttribute>();
        }

        /// <summary>The Description attribute of an enum value, else its name.</summary>
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
