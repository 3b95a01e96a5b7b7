/*
 * Extension methods that sort an ObservableCollection in place. SortIComparable reorders items
 * with Move calls, whereas Sort clears the collection and re-adds items in key order, raising a
 * reset and then one add per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NavigationApp.Infrastructure.Utilities
{
    public static class ObservableSort
    {
        public static void SortIComparable<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            var sortableList = new List<T>(collection);
            sortableList.Sort(comparison);

            // Each pass finds the i-th sorted item at or after position i and moves it to i. For
            // [3,1,2]: the first pass gives [1,3,2] and the second gives [1,2,3].
            for (int i = 0; i < sortableList.Count; i++)
            {
                int j = i;
                while (!EqualityComparer<T>.Default.Equals(collection[j], sortableList[i])) j++;
                collection.Move(j, i);
            }
        }

        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> observableCollection, Func<TSource, TKey> keySelector)
        {

            List<TSource> copiedCollection = observableCollection
                                                .OrderBy(keySelector)
                                                .ToList();

            observableCollection.Clear();

            foreach (var item in copiedCollection)
            {
                observableCollection.Add(item);
            }
        }
    }
}
