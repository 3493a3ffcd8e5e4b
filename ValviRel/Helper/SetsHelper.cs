/*
 * Makes an ObservableCollection follow another sequence in place. Items are matched by an integer
 * key, so the collection is not replaced and bound views see only removals, reloads and additions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValviRel.Helper
{
    public static class SetsHelper
    {
        /// <summary>
        /// Removes target items whose key is missing from source, passes each matched pair to
        /// reload as (existing, incoming), and appends unmatched source items. For example, target
        /// A1,B2 with source B2',C3 ends as B (reloaded from B2') followed by C.
        /// </summary>
        public static void TakeDifference<T>(this ObservableCollection<T> target, IEnumerable<T> source, Action<T, T> reload, Func<T, int> getHashCode = null)
        {
            Dictionary<int, T> targetByKey = new Dictionary<int, T>();
            Dictionary<int, T> sourceByKey = new Dictionary<int, T>();
            // The default key is GetHashCode, so distinct items with equal hash codes count as one
            // item.
            if (getHashCode == null) getHashCode = t => t.GetHashCode();

            foreach (var item in target)
            {
                // Keys must be unique within target, because Dictionary.Add throws
                // ArgumentException on a repeat.
                targetByKey.Add(getHashCode(item), item);
            }

            foreach (var item in source)
            {
                sourceByKey[getHashCode(item)] = item;
            }
            // Removal runs over a copy, because changing the collection while enumerating it
            // throws.
            foreach (var item in target.ToArray())
            {
                if (!sourceByKey.ContainsKey(getHashCode(item)))
                    target.Remove(item);
            }

            foreach (var item in source)
            {
                // A source item whose key repeats is reloaded or added once per occurrence, since
                // targetByKey is not updated by Add.
                if (targetByKey.ContainsKey(getHashCode(item)))
                {
                    reload(targetByKey[getHashCode(item)], item);
                }
                else
                {
                    target.Add(item);
                }
            }
        }
    }
}
