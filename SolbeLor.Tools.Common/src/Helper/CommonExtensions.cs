using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;

namespace SolbeLor.Tools.Common.Helper
{
    public static class CommonExtensions
    {
        /// <summary>
        /// The value in kilohertz as hertz: 5.kHz() is 5000.
        /// </summary>
        public static double kHz(this int value)
        {
            return value * 1000.0;
        }

        /// <summary>
        /// The version of the running program (the entry assembly).
        /// </summary>
        public static Version GetAssemblyVersion()
        {
            return ProgramAssembly().GetName().Version;
        }

        /// <summary>
        /// The title of the running program (the entry assembly), its name when it has no title.
        /// </summary>
        public static string GetAssemblyTitle()
        {
            var assembly = ProgramAssembly();
            var title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            return string.IsNullOrEmpty(title) ? assembly.GetName().Name : title;
        }

        /// <summary>
        /// Hands the change handler over from the old value of a property to the new one: the handler
        /// leaves the object in <paramref name="field"/>, the field takes <paramref name="newValue"/>
        /// and the handler is attached to it. A null new value only detaches.
        /// </summary>
        public static void UpdateProperty<T>(this object owner, T newValue, ref T field, PropertyChangedEventHandler childHandler)
            where T : class, INotifyPropertyChanged
        {
            if (field != null)
                field.PropertyChanged -= childHandler;

            field = newValue;

            if (field != null)
                field.PropertyChanged += childHandler;
        }

        /// <summary>
        /// Hands a collection property over like <see cref="UpdateProperty{T}(object, T, ref T, PropertyChangedEventHandler)"/>:
        /// <paramref name="collectionHandler"/> moves from the old collection to the new one, and
        /// <paramref name="itemHandler"/> from the items of the old collection to those of the new one.
        /// </summary>
        public static void UpdateProperty<T>(this object owner, ObservableCollection<T> newValue, ref ObservableCollection<T> field,
            NotifyCollectionChangedEventHandler collectionHandler, PropertyChangedEventHandler itemHandler)
        {
            if (field != null)
            {
                field.CollectionChanged -= collectionHandler;
                foreach (var item in field.OfType<INotifyPropertyChanged>())
                    item.PropertyChanged -= itemHandler;
            }

            field = newValue;

            if (field != null)
            {
                field.CollectionChanged += collectionHandler;
                foreach (var item in field.OfType<INotifyPropertyChanged>())
                    item.PropertyChanged += itemHandler;
            }
        }

        /// <summary>
        /// Keeps <paramref name="itemHandler"/> attached to the items of a changing collection: it is
        /// detached from the items that left and attached to the ones that came in.
        /// </summary>
        public static void OnPropertyCollectionChanged<T>(this object owner, NotifyCollectionChangedEventArgs e, PropertyChangedEventHandler itemHandler)
            where T : INotifyPropertyChanged
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<T>())
                    item.PropertyChanged -= itemHandler;
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<T>())
                    item.PropertyChanged += itemHandler;
            }
        }

        /// <inheritdoc cref="OnPropertyCollectionChanged{T}"/>
        public static void OnPropertyCollectionChanged(this object owner, NotifyCollectionChangedEventArgs e, PropertyChangedEventHandler itemHandler)
        {
            owner.OnPropertyCollectionChanged<INotifyPropertyChanged>(e, itemHandler);
        }

        /// <summary>
        /// Collects the values of <paramref name="source"/> over each period of
        /// <paramref name="time"/> and passes them on as one list; periods without values pass nothing.
        /// </summary>
        public static IObservable<IList<T>> BufferWhenAvailable<T>(this IObservable<T> source, TimeSpan time)
        {
            return source.Buffer(time).Where(values => values.Count > 0);
        }

        /// <summary>
        /// The attribute of type <typeparamref name="TAttribute"/> on the field of an enumeration value,
        /// or null.
        /// </summary>
        public static TAttribute GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<TAttribute>(false);
        }

        private static Assembly ProgramAssembly()
        {
            return Assembly.GetEntryAssembly() ?? typeof(CommonExtensions).Assembly;
        }
    }
}
