/*
 * Observable collection that adds an optional size cap, binary search and in-place reordering that
 * raises Move notifications rather than a reset. Sorting copies the items into a List, sorts that
 * copy, maps each item to its target index, and then moves the live items there by swaps using the
 * algorithm chosen by SortVersion. Sync makes the collection match a target list in three ordered
 * steps: drop items the target lacks, append those it adds, then reorder to the target's order. If
 * any step throws, the error is logged and the collection is rebuilt by clearing it and re-adding
 * the target items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using sydeTix.Logger;
using System.Linq;

namespace sydeTix.Presentation.ComponentModel
{
    public class ObservableCollectionEx<T> : ObservableCollection<T> where T : class
    {
        /// <summary>
        /// int.MaxValue means the size is effectively unlimited; only the capacity constructor sets
        /// a lower cap.
        /// </summary>
        readonly int _maxCapacity = int.MaxValue;

        public ObservableCollectionEx()
        { }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
        { }

        public ObservableCollectionEx(List<T> list) : base(list)
        { }

        /// <summary>
        /// A capacity of 0 is accepted, and then InsertItem drops every insert because no index is
        /// below 0.
        /// </summary>
        public ObservableCollectionEx(int maxCapacity)
        {
            if (maxCapacity < 0)
                throw new ArgumentOutOfRangeException("maxCapacity");

            _maxCapacity = maxCapacity;
        }

        public int MaxCapacity
        {
            get { return _maxCapacity; }
        }

        /// <summary>
        /// Chooses the reordering algorithm in Sort(metaData); any value other than SuperSort or
        /// QuickSort leaves the order unchanged.
        /// </summary>
        internal EnumSortVersionEx SortVersion { get; set; }

        /// <summary>
        /// The increment methods are Conditional("DEBUG"), so outside debug builds this counter and
        /// SwapCount stay 0.
        /// </summary>
        internal int ComparisonCount { get; private set; }

        internal int SwapCount { get; private set; }

        /// <summary>
        /// Per-item sync record: Found marks an item already in the collection, and FinalIndex is
        /// its position in the target order.
        /// </summary>
        class SyncMetaData
        {
            public bool Found;
            public int FinalIndex;
        }

        public int BinarySearch(T item)
        {
            return BinarySearch(item, Comparer<T>.Default);
        }

        public int BinarySearch(T item, IComparer<T> comparer)
        {
            return BinarySearch(0, Count, item, comparer);
        }

        public int BinarySearch(T item, Comparison<T> comparison)
        {
            return BinarySearch(0, Count, item, comparison);
        }

        public int BinarySearch(int index, int count, T item, IComparer<T> comparer)
        {
            if (comparer == null)
                throw new ArgumentNullException("comparer");

            return BinarySearch(index, count, item, comparer.Compare);
        }

        /// <summary>
        /// Follows the List&lt;T&gt; convention: returns the index when found, otherwise the
        /// bitwise complement of the insertion point. Searching 4 in [1,3,5]: mid 1 (3&lt;4) sets
        /// l=2, mid 2 (5&gt;4) sets h=1, the loop ends and ~2 = -3 is returned; on a match, l=~mid
        /// so ~l gives mid back.
        /// </summary>
        public int BinarySearch(int index, int count, T item, Comparison<T> comparison)
        {
            // ObservableCollection.CheckReentrancy throws when a CollectionChanged handler tries
            // to modify the collection while more than one handler is attached.
            CheckReentrancy();

            if (comparison == null)
                throw new ArgumentNullException("comparison");

            if (index < 0 || index > Count)
                throw new ArgumentOutOfRangeException("index", index, "index is out of range");

            if (count < 0 || index + count > Count)
                throw new ArgumentOutOfRangeException("count", count, "count is out of range");

            int l = index;
            int h = index + count - 1;
            while (l <= h)
            {
                IncrementComparisonCount();

                // Shift binds more loosely than subtraction, so this is l + ((h - l) >> 1), which
                // avoids the overflow of (l + h) / 2.
                int mid = (l + (h - l >> 1));
                int comparison_result = comparison(this[mid], item);

                if (comparison_result < 0)
                {
                    l = mid + 1;
                }
                else if (comparison_result > 0)
                {
                    h = mid - 1;
                }
                else
                {
                    l = ~mid;
                    break;
                }
            }

            return ~l;
        }

        public void Sort()
        {
            Sort(o => o.Sort());
        }

        public void Sort(Comparison<T> comparison)
        {
            Sort(o => o.Sort(comparison));
        }

        public void Sort(IComparer<T> comparer)
        {
            Sort(o => o.Sort(comparer));
        }

        public void Sort(int index, int count, IComparer<T> comparer)
        {
            // Only that slice of the copy is reordered; items outside it keep their current index
            // as their final index, so they are not moved.
            Sort(o => o.Sort(index, count, comparer));
        }

        public void Swap(int index1, int index2)
        {
            if (index1 < 0 || index1 >= Count)
                throw new ArgumentOutOfRangeException("index1", index1, "index1 is out of range");

            if (index2 < 0 || index2 >= Count)
                throw new ArgumentOutOfRangeException("index2", index2, "index2 is out of range");

            SwapItems(index1, index2);
        }

        public void Sync(List<T> syncToItems, List<T> removedItems = null)
        {
            CheckReentrancy();
            try
            {
                // A null or empty target empties the collection, reporting every current item
                // through removedItems first.
                if (syncToItems == null || syncToItems.Count == 0)
                {
                    if (removedItems != null && Items.Count > 0)
                        removedItems.AddRange(Items);

                    Clear();
                }
                else
                {
                    // The order matters: RemoveMissing sets the Found flags that AddMissing reads,
                    // and the reorder needs every target item present.
                    Dictionary<object, SyncMetaData> metaData = CreateMetaData(syncToItems);
                    RemoveMissing(metaData, removedItems);
                    AddMissing(metaData, syncToItems);
                    Sort(metaData);
                }
            }
            catch (Exception ex)
            {
                // Fallback path: the collection is rebuilt from the target by plain Adds, so the
                // capacity cap still applies through InsertItem.
                _log.Error(ex);
                Logic.Fail(ex.Message);

                Clear();
                if (syncToItems != null)
                {
                    foreach (T item in syncToItems)
                    {
                        Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts at or beyond the cap are silently dropped; inserts below it first trim the tail
        /// so the count stays under the cap. With a cap of 3 and [a,b,c], inserting x at 0 removes
        /// c and yields [x,a,b].
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (index < _maxCapacity)
            {
                for (int nIndex = Count - 1; nIndex >= _maxCapacity - 1; nIndex--)
                {
                    RemoveAt(nIndex);
                }

                base.InsertItem(index, item);
            }
        }

        /// <summary>
        /// Calculates the sort order for each item in the collection and records it as meta data.
        /// </summary>
        Dictionary<object, SyncMetaData> CreateMetaData(List<T> syncToItems)
        {
            Dictionary<object, SyncMetaData> metaData = new Dictionary<object, SyncMetaData>();
            // Only the first _maxCapacity target items receive metadata, so extra target items are
            // ignored by the whole sync.
            int count = Math.Min(syncToItems.Count, _maxCapacity);
            for (int nIndex = 0; nIndex < count; nIndex++)
            {
                T item = syncToItems[nIndex];
                Logic.Assert(!metaData.ContainsKey(item),
                    "Cannot sync to a list with multiple copies of the same item");

                // Dictionary.Add throws on a duplicate key, so a target holding one item twice
                // fails here and, during Sync, falls into the rebuild path.
                metaData.Add(item, new SyncMetaData
                {
                    FinalIndex = nIndex
                });
            }
            return metaData;
        }

        /// <summary>
        /// Removes items that are in the collection but are missing from the sync list.
        /// </summary>
        void RemoveMissing(Dictionary<object, SyncMetaData> metaData, List<T> removedItems)
        {
            // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
            for (int nIndex = Items.Count - 1; nIndex >= 0; nIndex--)
            {
                T item = this.Items[nIndex];
                SyncMetaData data;
                if (metaData.TryGetValue(item, out data))
                {
                    data.Found = true;
                }

                else
                {
                    RemoveAt(nIndex);

                    if (removedItems != null)
                        removedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Appends items that are missing from the collection but are in the sync list.
        /// </summary>
        void AddMissing(Dictionary<object, SyncMetaData> metaData, List<T> syncToItems)
        {
            // After removals, every remaining item has a metadata entry, so when the counts
            // already match there is nothing to add.
            if (this.Items.Count < metaData.Count)
            {
                for (int nIndex = 0; nIndex < metaData.Count; nIndex++)
                {
                    T item = syncToItems[nIndex];
                    if (!metaData[item].Found)
                    {
                        // Appended at the end and moved to its place by the later reorder; the
                        // count stays below metaData.Count, so the cap never drops these adds.
                        Add(item);
                    }
                }
            }
        }

        void Sort(Action<List<T>> sortCallback)
        {
            CheckReentrancy();
            if (this.Count <= 1)
                return;

            // Sorting a copy and then replaying the result as swaps keeps bound views informed
            // through Move events instead of a reset.
            List<T> list = new List<T>(this.Items);
            sortCallback(list);

            Dictionary<object, SyncMetaData> metaData = CreateMetaData(list);
            Sort(metaData);
        }

        void Sort(Dictionary<object, SyncMetaData> metaData)
        {
            if (Items.Count <= 1)
                return;

            switch (SortVersion)
            {
                case EnumSortVersionEx.SuperSort:
                    SuperSort(metaData);
                    break;
                case EnumSortVersionEx.QuickSort:
                    QuickSort(metaData, 0, Items.Count - 1);
                    break;
            }
        }

        /// <summary>
        /// Cycle placement: working from the end, the item at each position is swapped to its final
        /// index until the item landing there belongs there. For [c,a,b] with targets a0,b1,c2: at
        /// index 2, b goes to 1 giving [c,b,a], then a goes to 0 giving [a,b,c]. Each FinalIndex
        /// must be a distinct position within the collection.
        /// </summary>
        void SuperSort(Dictionary<object, SyncMetaData> metaData)
        {
            for (int currentIndex = Items.Count - 1; currentIndex >= 0; currentIndex--)
            {
                while (currentIndex != metaData[this.Items[currentIndex]].FinalIndex)
                {
                    int newIndex = metaData[this.Items[currentIndex]].FinalIndex;
                    SwapItems(currentIndex, newIndex);
                }
            }
        }

        /// <summary>
        /// Quicksort on FinalIndex: ends that already sit in place are trimmed first, then the
        /// middle item is moved to the end as pivot and a single pass gathers the items with
        /// smaller target indexes in front of it.
        /// </summary>
        void QuickSort(Dictionary<object, SyncMetaData> metaData, int startIndex, int endIndex)
        {
            while (startIndex < endIndex && startIndex == metaData[this.Items[startIndex]].FinalIndex)
                startIndex++;

            while (startIndex < endIndex && endIndex == metaData[this.Items[endIndex]].FinalIndex)
                endIndex--;

            if (startIndex < endIndex)
            {
                int middleIndex = (startIndex + endIndex) >> 1;
                T pivot = this.Items[middleIndex];
                int pivotIndex = metaData[pivot].FinalIndex;

                int newPivotIndex = startIndex;
                SwapItems(middleIndex, endIndex);
                for (int currentIndex = startIndex; currentIndex < endIndex; currentIndex++)
                {
                    SyncMetaData currentData = metaData[this.Items[currentIndex]];
                    if (currentData.FinalIndex < pivotIndex)
                    {
                        SwapItems(currentIndex, newPivotIndex);
                        newPivotIndex++;
                    }
                }
                // Puts the pivot right after the smaller items, which is its final slot, so the
                // recursion excludes it.
                SwapItems(newPivotIndex, endIndex);

                QuickSort(metaData, startIndex, newPivotIndex - 1);
                QuickSort(metaData, newPivotIndex + 1, endIndex);
            }
        }

        void SwapItems(int index1, int index2)
        {
            CheckReentrancy();
            IncrementSwapCount();
            if (index1 == index2)
                return;

            if (index1 > index2)
            {
                int temp = index1;
                index1 = index2;
                index2 = temp;
            }

            T item1 = this.Items[index1];
            T item2 = this.Items[index2];

            this.Items[index1] = item2;
            this.Items[index2] = item1;

            // The two events describe the swap as sequential moves. Swapping 0 and 2 in [a,b,c,d]:
            // c moves from 2 to 0, giving [c,a,b,d]; then a, now at index 1, moves to 2, giving
            // [c,b,a,d], which matches the list.
            NotifyMove(item2, index1, index2);
            NotifyMove(item1, index2, index1 + 1);

            NotifyItemChanged();
        }

        void NotifyMove(T item, int index, int oldIndex)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Move, item, index, oldIndex));
        }

        void NotifyItemChanged()
        {
            // "Item[]" is the indexer's property name, so bindings on indexed items refresh after
            // the swap.
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }

        /// <summary>
        /// Debug-only check that the collection equals the target by reference, item by item, and
        /// that BinarySearch over target indexes finds each item at its own position.
        /// </summary>
        [Conditional("DEBUG")]
        void SanityTestCollection(Dictionary<object, SyncMetaData> metaData, List<T> syncToItems)
        {
            Logic.Assert(this.Count == Math.Min(syncToItems.Count, _maxCapacity), "Count mismatch: {0} != Min({1}, {2})", this.Count, syncToItems.Count, _maxCapacity);

            //Make sure everything is correctly sorted, we want to make sure each element was sorted without relying on Comparision<T>'s to be self consistent
            Comparison<T> comparison = delegate(T x, T y)
            {
                return metaData[x].FinalIndex.CompareTo(metaData[y].FinalIndex);
            };

            for (int nIndex = 0; nIndex < this.Items.Count; nIndex++)
            {
                Logic.Assert(Object.ReferenceEquals(syncToItems[nIndex], this.Items[nIndex]), "Item mismatch at index {0}", nIndex);
                Logic.Assert(this.BinarySearch(this[nIndex], comparison) == nIndex, "Binary search failed at index {0}", nIndex);
            }
        }

        [Conditional("DEBUG")]
        void IncrementComparisonCount()
        {
            ComparisonCount++;
        }

        [Conditional("DEBUG")]
        void IncrementSwapCount()
        {
            SwapCount++;
        }

        [Conditional("DEBUG")]
        void ResetCounts()
        {
            ComparisonCount = 0;
            SwapCount = 0;
        }

        /// <summary>
        /// One static log shared by every instance of each closed generic type.
        /// </summary>
        static readonly IAppLog _log = new AppLog("", true);
    }
}
