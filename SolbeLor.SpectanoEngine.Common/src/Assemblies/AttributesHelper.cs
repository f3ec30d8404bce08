/*
 * Reflection helpers that find attributes on assemblies, types and methods. The type and method
 * searches build a new list on each call and return it as a read-only wrapper; the method search
 * that takes a class list can be fed the result of GetClassesWithAttribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
namespace SolbeLor.SpectanoEngine.Common.Assemblies
{
    public static class AttributesHelper
    {
        public static bool HasAssemblyAttribute<T>(this Assembly assembly) where T : Attribute
        {
            return assembly.GetCustomAttributes( typeof( T ), false ).Length > 0;
        }

        /// <summary>
        /// Attribute types are checked one at a time, so a type carrying two of the requested
        /// attributes appears twice; entries that do not derive from Attribute are skipped without
        /// notice.
        /// </summary>
        public static IEnumerable<Type> GetClassesWithAttribute( this Assembly assembly, params Type[] attributeTypes )
        {
            var list = new List<Type>();


            foreach ( var at in attributeTypes.Where( t => typeof( Attribute ).IsAssignableFrom( t ) ) )
            {
                list.AddRange( from t in assembly.GetTypes() where t.GetCustomAttributes( at, false ).Length > 0 select t );
            }

            return list.AsReadOnly();
        }

        public static IEnumerable<MethodInfo> GetMethodsWithAttributes( IEnumerable<Type> classes, params Type[] attributeTypes )
        {
            List<MethodInfo> list = new List<MethodInfo>();

            foreach ( var c in classes )
            {
                foreach ( var attributeType in attributeTypes )
                {
                    // GetMethods returns public methods, including inherited ones, so a base
                    // method can be listed again for each derived class scanned.
                    list.AddRange( from m in c.GetMethods() where ( from a in m.GetCustomAttributes( attributeType, false ) select a ).Count() > 0 select m );
                }
            }
            return list.AsReadOnly();
        }

        public static IEnumerable<MethodInfo> GetMethodsWithAttributes( this Assembly assembly, Type attributeType )
        {
            var list = new List<MethodInfo>();

            foreach ( var t in assembly.GetTypes() )
            {
                list.AddRange( from m in t.GetMethods() where m.GetCustomAttributes( attributeType, false ).Length > 0 select m );
            }

            return list.AsReadOnly();
        }

        /// <summary>
        /// Attributes inherited from base members are ignored because false is passed for the
        /// inherit flag.
        /// </summary>
        public static T[] GetAttributeValues<T>( this MemberInfo memberInfo ) where T : Attribute
        {
            return memberInfo.GetCustomAttributes( typeof( T ), false ) as T[];
        }

        /// <summary>
        /// FirstOrDefault yields null for an empty array.
        /// </summary>
        public static T GetAttributeValue<T>( this MemberInfo memberInfo ) where T : Attribute
        {
            return memberInfo.GetAttributeValues<T>().FirstOrDefault();
        }
    }
}
