/*
 * Orders two objects of T by the value of one public property, read by reflection on every
 * comparison. The values are compared with the non-generic default comparer, either
 * culture-sensitive or invariant, and a direction factor of -1 flips the result for descending
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace SolbeLor.SpectanoEngine.Common.Data
{
    public class PropertyComparer<T> : Comparer<T>
    {
        private PropertyInfo info;
        private int direction;
        private bool invariant = false;

        public PropertyComparer(string propertyName, bool descending, bool invariant)
            : this(propertyName, descending)
        {
            this.invariant = invariant;
        }

        public PropertyComparer(string propertyName, bool descending)
        {
            Type objType = typeof(T);
            info = objType.GetProperty(propertyName);
            // Multiplying by -1 turns, for example, a result of 1 into -1, so larger values come
            // first.
            direction = descending ? -1 : 1;
        }

        public override int Compare(T x, T y)
        {
            object xVal = info.GetValue(x, null);
            object yVal = info.GetValue(y, null);

            if (invariant)
                return direction * Comparer.DefaultInvariant.Compare(xVal, yVal);
            else
                return direction * Comparer.Default.Compare(xVal, yVal);
        }
    }
}
