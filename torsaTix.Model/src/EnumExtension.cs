/*
 * Gives enum values display text by finding a TextAttribute or FullNameAttribute on the enum field
 * through reflection. Each attribute stores a key, and its Value returns the matching resource
 * string when one exists, otherwise the key itself. GetFullName falls back to ToText, which in
 * turn falls back to the enum's name.
 */
using System;
using System.Linq;
using System.Reflection;
using torsaTix.Model.Resource;

namespace torsaTix.Model
{
    public static class EnumExtension
    {
        public static string ToText(this Enum value)
        {
            var attr = value.GetAttribute<TextAttribute>();
            if (attr != null)
            {
                return attr.Value;
            }
            return value.ToString();
        }


        public static string GetFullName(this Enum value)
        {
            var attr = value.GetAttribute<FullNameAttribute>();
            if (attr != null)
            {
                return attr.Value;
            }
            return value.ToText();
        }

        public static TAttribute GetAttribute<TAttribute>(this Enum e) where TAttribute : Attribute
        {
            // The field is found by the value's name, so an undefined number or a combined flags
            // value has no such field and the result is null.
            FieldInfo info = e.GetType().GetRuntimeField(e.ToString());
            if (info != null)
            {
                return info.GetCustomAttributes(typeof(TAttribute), false).FirstOrDefault() as TAttribute;
            }

            return default(TAttribute);
        }

    }

    public class TextAttribute : Attribute
    {
        private string _value;

        public TextAttribute(string value)
        {
            this._value = value;
        }

        public string Value
        {
            get
            {
                // When the key is found the lookup runs twice; a missing key returns the stored
                // text, so an attribute built with a plain sentence shows that sentence as is.
                if (Resource.Resource.ResourceManager.GetString(_value) != null)
                {
                    return Resource.Resource.ResourceManager.GetString(_value);
                }
                return _value;
            }
        }
    }

    public class FullNameAttribute : Attribute
    {
        private string _value;

        public FullNameAttribute(string value)
        {
            this._value = value;
        }

        public string Value
        {
            get
            {
                if (Resource.Resource.ResourceManager.GetString(_value)!=null)
                {
                    return Resource.Resource.ResourceManager.GetString(_value);
                }
                return _value;
            }
        }
    }
}
