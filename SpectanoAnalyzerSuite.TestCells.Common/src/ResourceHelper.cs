/*
 * Reads a localized string from a resources class. It finds a public static property of the given
 * name on the type and returns that property's value.
 */
using System;
using System.Reflection;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public static class ResourceHelper
    {
        public static string GetResourceLookup(this Type resourceType, string resourceName)
        {
            // A null type or name yields null without any lookup. A missing property, or one whose
            // type is not string, throws InvalidOperationException.
            if (resourceType != null && resourceName != null)
            {
                var property = resourceType.GetProperty(resourceName, BindingFlags.Public | BindingFlags.Static);
                if (property == null)
                {
                    throw new InvalidOperationException(ErrorMessages.ResourceTypeDoesNotHaveProperty);
                }
                else if (property.PropertyType != typeof(string))
                {
                    throw new InvalidOperationException(ErrorMessages.ResourcePropertyIsNotStringType);
                }
                return (string)property.GetValue(null, null);
            }
            return null;
        }
    }
}
