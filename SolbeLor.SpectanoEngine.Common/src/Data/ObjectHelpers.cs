using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using SolbeLor.SpectanoEngine.Common.Conversion;

namespace SolbeLor.SpectanoEngine.Common.Data
{
    /// <summary>
    /// 	Static class to help on some object operations.
    /// </summary>
    public static class ObjectHelpers
    {
        /// <summary>
        /// 	An array of Url segment seperators.
        /// </summary>
        private static char[] PathSeparators = new char[] { '/', '\\', '.' };

        /// <summary>
        /// 	Gets a property/field/collection index value of an object. Collection indexes in path should be specified like: children[0].house
        /// </summary>
        /// <param name = "o">Object to get value in it</param>
        /// <param name = "member">Name of member to receive data.</param>
        /// <returns>Object value at the end of path.</returns>
        public static object GetValue(object o, string member)
        {
            return ObjectHelpers.GetChildObject(o, member, false);
        }

        public static T GetValue<T>(object o, string member)
        {
            return ObjectHelpers.GetValue(o, member).ConvertTo<T>();
        }

        /// <summary>
        /// 	Sets a property of an object. Collection indexes in path should be specified like: children[0].house
        /// </summary>
        /// <param name = "o">Object to set value of.</param>
        /// <param name = "member">Object member</param>
        /// <param name = "value">A value to set</param>
        public static void SetValue(object o, string member, object value)
        {
            ObjectHelpers.SetChildObject(o, member, value, true, false, null);
        }

        public static void SetValueTypeSave(object o, string member, object value)
        {
            ObjectHelpers.SetValueTypeSave(o, member, value, CultureInfo.CurrentCulture);
        }
        public static void SetValueTypeSave(object o, string member, object value, IFormatProvider formatProvider)
        {
            ObjectHelpers.SetChildObject(o, member, value, true, true, formatProvider);
        }

        public static object GetOrCreate(object o, string member)
        {
            return ObjectHelpers.GetChildObject(o, member, true);
        }

        /// <summary>
        /// 	Creates a new object in collection and adds it to collection.
        /// </summary>
        /// <param name = "collection">Collection to add new item to it.</param>
        /// <returns>Created item.</returns>
        public static object AddCollectionMember(IList collection)
        {
            object newItem = ObjectHelpers.CreateObject(ObjectHelpers.GetCollectionMemberType(collection));
            collection.Add(newItem);

            return newItem;
        }

        /// <summary>
        /// 	Creates a new object in collection and adds it to collection. An array or other
        /// 	collection without an Add method is replaced by a copy that holds the new item.
        /// </summary>
        /// <param name = "collection">Collection to add new item to it.</param>
        /// <returns>Created item.</returns>
        public static object AddCollectionMember(ref object collection)
        {
            if (collection is IList && !(collection as IList).IsFixedSize)
                return AddCollectionMember(collection as IList);

            if (collection is IEnumerable)
            {
                Type collectionType = collection.GetType();
                Type memberType = ObjectHelpers.GetCollectionMemberType(collection as IEnumerable);
                if (memberType != null)
                {
                    MethodInfo method = collectionType.GetMethod("Add", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null, new Type[] { memberType }, null);
                    if (method != null)
                    {
                        object newItem = ObjectHelpers.CreateObject(memberType);
                        method.Invoke(collection, new object[] { newItem });
                        return newItem;
                    }
                    else
                    {
                        IList copy = (collection as IEnumerable).CreateGenericList();
                        object newItem = ObjectHelpers.AddCollectionMember(copy);

                        if (collectionType.IsArray)
                        {
                            Array array = Array.CreateInstance(memberType, copy.Count);
                            copy.CopyTo(array, 0);
                            collection = array;
                        }
                        else
                            collection = copy;

                        return newItem;
                    }
                }
                else
                    return null;
            }
            else
                throw new InvalidOperationException();
        }

        /// <summary>
        /// 	Creates an object of specified type.
        /// </summary>
        /// <param name = "t">Type of object to create it's instance.</param>
        /// <returns>Returns new object of specified type.</returns>
        public static object CreateObject(Type t)
        {
            ConstructorInfo ci = t.GetConstructor(new Type[] { });

            if (ci == null) //No parameterless constructor
                return FormatterServices.GetUninitializedObject(t);
            else
                return ci.Invoke(null);
        }

        /// <summary>
        /// 	Creates an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of object to create it's instance.</typeparam>
        /// <returns>Returns new object of specified type.</returns>
        public static T CreateObject<T>()
        {
            return (T)ObjectHelpers.CreateObject(typeof(T));
        }

        /// <summary>
        /// 	Creates a generic list using specified type as the List{T}'s T.
        /// </summary>
        /// <param name = "memberType">Type of T member.</param>
        /// <returns>New generic list.</returns>
        public static IList CreateGenericList(Type memberType)
        {
            return Activator.CreateInstance(typeof(List<>).MakeGenericType(memberType)) as IList;
        }

        /// <summary>
        /// 	Creates a generic list from source collection.
        /// </summary>
        /// <param name = "collection">Source collection used to create from.</param>
        /// <returns>Created list</returns>
        public static IList CreateGenericList(this IEnumerable collection)
        {
            return Activator.CreateInstance(typeof(List<>).MakeGenericType(ObjectHelpers.GetCollectionMemberType(collection)), new object[] { collection }) as IList;
        }

        /// <summary>
        /// Appends specified objects to the end of the enumeration.
        /// </summary>
        /// <param name="collection">Collection to extend.</param>
        /// <param name="values">Objects to append.</param>
        /// <returns>Enumeration containing old values and new added ones.</returns>
        public static IEnumerable Append(this IEnumerable collection, params object[] values)
        {
            IList newEnumerable = (collection).CreateGenericList();
            foreach (var item in values)
                newEnumerable.Add(item);
            return newEnumerable;
        }

        public static IDictionary CreateGenericDictionary(Type keyType, Type valueType)
        {
            return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, valueType)) as IDictionary;
        }

        /// <summary>
        /// 	Gets type of an enumerable.
        /// </summary>
        /// <param name = "collection">Enumerable collection to get it's member type.</param>
        /// <returns>Member type.</returns>
        /// <remarks>
        /// 	<para>
        /// 		Normally it gets T in GenericList&lt;T&gt;.
        /// 	</para>
        /// </remarks>
        public static Type GetCollectionMemberType(IEnumerable collection)
        {
            Type collectionType = collection.GetType();

            if (collectionType.HasElementType)
                return collectionType.GetElementType();
            else if (collectionType.IsGenericType)
                return collectionType.GetGenericArguments().FirstOrDefault();
            else if (collectionType.BaseType.IsGenericType)
                return collectionType.BaseType.GetGenericArguments().FirstOrDefault();
            else if (collectionType.GetInterfaces().Where(interf => interf.IsGenericType).Count() > 0)
                return collectionType.GetInterfaces().Where(interf => interf.IsGenericType).First().GetGenericArguments().FirstOrDefault();
            else if (collection.Cast<object>().Count() > 0)
                return collection.Cast<object>().ElementAt(0).GetType();

            return null;
        }

        public static TValue GetSingleValue<TValue, TEnum>(this IEnumerable<TEnum> collection, string fieldName, TValue defaultValue)
        {
            IEnumerable<TValue> values = collection.Select(m => ObjectHelpers.GetValue<TValue>(m, fieldName)).Distinct();
            return (values.Count() == 1)
                ? values.Single()
                : defaultValue;
        }

        private static TargetObjectInfo GetMember(object o, string member)
        {
            if (o == null)
                return null;

            string[] path = member.Split(new char[] { '/' }, 2);
            TargetObjectInfo toi = new TargetObjectInfo(o, path[0]);
            if (path.Length == 1) //End Of Tag
                return toi;

            return GetMember(toi.GetValue(), path[1]);
        }

        private static void SetChildObject(object o, string childName, object value, bool createPath, bool doCast, IFormatProvider formatProvider)
        {
            string[] path = childName.Split(PathSeparators);

            if (path.Length == 1) //End Of Tag
            {
                TargetObjectInfo toi = new TargetObjectInfo(o, childName);
                toi.SetValue(value, doCast, formatProvider);
                return;
            }

            object newO = ObjectHelpers.GetChildObject(o, string.Join("/", path.Take(path.Length - 1).ToArray()), createPath);
            SetChildObject(newO, path.Last(), value, createPath, doCast, formatProvider);
        }

        private static object GetChildObject(object o, string childName, bool createIfNecessary)
        {
            string[] path = childName.Split(PathSeparators, 2);

            object newO = null;

            if (path[0].EndsWith("]"))
            {
                //We should handle indexing : children[0]
                Match m = Regex.Match(path[0], @"^(.+)(\[([0-9]+)\]){1}$");
                string collectionMember = m.Groups[1].Value;
                int index = int.Parse(m.Groups[3].Value);

                TargetObjectInfo collection = new TargetObjectInfo(o, collectionMember);
                if (createIfNecessary && collection.GetValue() == null)
                    collection.New();

                newO = collection.GetValue(index);
                if (createIfNecessary && newO == null)
                    newO = collection.FillCollection(index);
            }
            else
            {
                //It's a normal field
                TargetObjectInfo fieldTarget = new TargetObjectInfo(o, path[0]);
                newO = fieldTarget.GetValue();
                if (newO == null & createIfNecessary)
                    newO = fieldTarget.New();
            }

            if (path.Length == 1) // its Last part
                return newO;

            return ObjectHelpers.GetChildObject(newO, path[1], createIfNecessary);
        }

        public static string GetName<T>(Expression<Func<T>> m)
        {
            var me = m.Body as MemberExpression;

            if (me == null)
            {
                throw new ArgumentException("Argument must be a member expressen!");
            }


            return me.Member.Name;
        }

        private class TargetObjectInfo
        {
            public TargetObjectInfo(object o, string memberName)
            {
                this.TargetObject = o;
                this.MemberInfo = this.TargetObject.GetType().GetMember(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault();
            }

            public MemberInfo MemberInfo
            {
                get;
                set;
            }

            public object TargetObject
            {
                get;
                set;
            }

            public bool IsEnumerable
            {
                get
                {
                    return this.MemberInfo.DeclaringType.IsAssignableFrom(typeof(IEnumerable));
                }
            }

            public object GetValue()
            {
                if (this.MemberInfo is PropertyInfo)
                    return (this.MemberInfo as PropertyInfo).GetValue(this.TargetObject, null);
                else if (this.MemberInfo is FieldInfo)
                    return (this.MemberInfo as FieldInfo).GetValue(this.TargetObject);
                else if (this.MemberInfo is MethodInfo)
                    return (this.MemberInfo as MethodInfo).Invoke(this.TargetObject, null);

                return null;
            }

            public object GetValue(int index)
            {
                IEnumerable member = this.GetValue() as IEnumerable;
                if (member == null)
                    return null;

                return member.Cast<object>().ElementAtOrDefault(index);
            }

            public void SetValue(object value)
            {
                this.SetValue(value, false, null);
            }
            public void SetValue(object value, bool cast, IFormatProvider formatProvider)
            {
                if (cast)
                    value = CorrectType(value, formatProvider);

                if (this.MemberInfo is PropertyInfo)
                    (this.MemberInfo as PropertyInfo).SetValue(this.TargetObject, value, null);
                else if (this.MemberInfo is FieldInfo)
                    (this.MemberInfo as FieldInfo).SetValue(this.TargetObject, value);
                else if (this.MemberInfo is MethodInfo)
                    (this.MemberInfo as MethodInfo).Invoke(this.TargetObject, new object[] { value });
            }

            public object FillCollection(int toIndex)
            {
                IEnumerable collection = this.GetValue() as IEnumerable;
                if (collection is IList)
                {
                    Type t = collection.GetType();
                    if (t.IsGenericType || t.BaseType.IsGenericType)
                    {
                        Type innerType = t.IsGenericType ? t.GetGenericArguments().First() : t.BaseType.GetGenericArguments().First();
                        object lastAdded = null;

                        while ((collection as IList).Count <= toIndex)
                        {
                            lastAdded = Activator.CreateInstance(innerType);
                            (collection as IList).Add(lastAdded);
                        }

                        return lastAdded;
                    }
                }

                return null;
            }

            public object New()
            {
                object newObject = this.GetInstance();
                this.SetValue(newObject);
                return newObject;
            }

            public object GetInstance()
            {
                Type t = this.GetValueType();

                if (t != null)
                    return Activator.CreateInstance(t);

                return null;
            }

            public Type GetValueType()
            {
                if (this.MemberInfo is PropertyInfo)
                    return (this.MemberInfo as PropertyInfo).PropertyType;
                else if (this.MemberInfo is FieldInfo)
                    return (this.MemberInfo as FieldInfo).FieldType;
                else if (this.MemberInfo is MethodInfo)
                    return (this.MemberInfo as MethodInfo).ReturnType;

                return null;
            }

            private object CorrectType(object value, IFormatProvider formatProvider)
            {
                Type t = GetValueType();
                if (t != null && value != null && value.GetType() != t)
                    return value.ConvertTo(value, t, formatProvider);
                else
                    return value;
            }
        }
    }
}
