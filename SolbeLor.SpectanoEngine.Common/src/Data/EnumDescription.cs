/*
 * Converts enum values to display text and back again. The text comes from a localized resource
 * string when the enum type is marked localizable and the key is found. Failing that, it comes
 * from the member's DescriptionAttribute, and failing that, from the value's ToString. The reverse
 * mapping scans every defined value and compares its forward text with the input. Two static
 * fields, the resource base name and an optional default manager, are shared process-wide and
 * decide which resources the overloads without a manager use. The type converter plugs both
 * directions into the TypeConverter mechanism for enum type T.
 */
namespace SolbeLor.SpectanoEngine.Common.Data
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Resources;

    /// <summary>
    /// Get description of enum members
    /// </summary>
    public static class EnumDescription
    {
        /// <summary>
        /// Base-name suffix, joined to the enum's namespace when no default manager is set; an enum
        /// in namespace A.B gives "A.B.LocalizedTexts".
        /// </summary>
        private static string resourceName = "LocalizedTexts";
        /// <summary>
        /// When set, this manager replaces the per-assembly resource lookup for every enum.
        /// </summary>
        private static ResourceManager defaultResourceManager = null;

        /// <summary>
        /// Get description of enum
        /// </summary>
        /// <param name="value">Enum value</param>
        /// <returns>Description</returns>
        public static string Get(Enum value)
        {
            return Get(value, GetResourceManager(value));
        }

        /// <summary>
        /// Get description of enum
        /// </summary>
        /// <param name="value">Enum value</param>
        /// <param name="resourceManager">ResourceManager object</param>
        /// <returns>Description</returns>
        public static string Get(Enum value, ResourceManager resourceManager)
        {
            if(resourceManager != null)
            {
                // Any exception from reflection or resource lookup, such as
                // MissingManifestResourceException when no resources exist, is swallowed so the
                // DescriptionAttribute path still runs.
                try
                {
                    // Only an attribute declared on the enum type itself counts, since inherit is
                    // false, and only the first one is read.
                    LocalizableAttribute[] localizableAttributes = (LocalizableAttribute[])(value.GetType().GetCustomAttributes(typeof(LocalizableAttribute), false));
                    if(localizableAttributes.Any() && localizableAttributes[0].IsLocalizable)
                    {
                        // For enum Color with value Red the key is "Color_Red"; the
                        // double-underscore key "Color__Red" is tried second.
                        string enumKey = string.Format("{0}_{1}", value.GetType().Name, value);
                        string description = resourceManager.GetString(enumKey);
                        if(description == null)
                        {
                            description = resourceManager.GetString(string.Format("{0}__{1}", value.GetType().Name, value));
                        }

                        if(description != null)
                        {
                            return description;
                        }
                    }
                }
                catch
                {
                }
            }

            // GetField(value.ToString()) returns null for combined flags or undefined numeric
            // values, so the plain string form is returned for those.
            System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());
            if(field == null)
            {
                return value.ToString();
            }

            // Only the first DescriptionAttribute is used; without one, the member name is
            // returned.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])(field.GetCustomAttributes(typeof(DescriptionAttribute), false));

            if(attributes.Length == 0)
            {
                return value.ToString();
            }
            else
            {
                return attributes[0].Description;
            }
        }

        public static Enum GetEnumForDescription(Type enumType, string value)
        {
            return GetEnumForDescription(enumType, value, null);
        }

        public static Enum GetEnumForDescription(Type enumType, string value, ResourceManager resourceManager)
        {
            // A null manager still goes through Get(Enum), which uses the default or assembly
            // resources, so localized text can match here too.
            if(resourceManager == null)
            {
                foreach(Enum enumValue in Enum.GetValues(enumType))
                {
                    // The string comparison is exact and case-sensitive; when several values share
                    // a text, the first in Enum.GetValues order wins.
                    if(Get(enumValue) == value)
                    {
                        return enumValue;
                    }
                }
            }
            else
            {
                foreach(Enum enumValue in Enum.GetValues(enumType))
                {
                    if(Get(enumValue, resourceManager) == value)
                    {
                        return enumValue;
                    }
                }
            }

            // Unmatched text yields null rather than an exception.
            return null;
        }

        /// <summary>
        /// Get or set resource file name for localized enum description.
        /// </summary>
        public static string LocalizedResourcesName
        {
            get
            {
                return resourceName;
            }

            set
            {
                // Affects only later calls, and has no effect while DefaultResourceManager is set.
                resourceName = value;
            }
        }

        /// <summary>
        /// Gets or sets a static resource manager for enum description.
        /// </summary>
        public static ResourceManager DefaultResourceManager
        {
            get
            {
                return defaultResourceManager;
            }

            set
            {
                defaultResourceManager = value;
            }
        }

        /// <summary>
        /// Get resource manager
        /// </summary>
        /// <param name="value">Enum value</param>
        /// <returns>Resource manager</returns>
        private static ResourceManager GetResourceManager(Enum value)
        {
            if(defaultResourceManager != null)
            {
                return defaultResourceManager;
            }

            Type type = value.GetType();
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(type);
            // A new ResourceManager is built on every call that has no default manager.
            return new ResourceManager(type.Namespace + "." + resourceName, assembly);
        }
    }

    /// <summary>
    /// T supplies the enum type searched when converting from text.
    /// </summary>
    public class EnumWithDescriptionTypeConverter<T> : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are accepted; base class capabilities are not consulted.
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if(value is string)
            {
                // The culture argument is not passed on, so resource text follows GetString's
                // default, the current UI culture; unmatched text returns null.
                return EnumDescription.GetEnumForDescription(typeof(T), value as string);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if(destinationType == typeof(string))
            {
                // Uses the same shared resource settings as ConvertFrom, so the text round-trips
                // when descriptions are unique.
                return EnumDescription.Get((Enum)value);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
