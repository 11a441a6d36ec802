/*
 * Keeps sync items in a list ordered by an integer sort key. Each change returns the items whose
 * keys it set or changed, collected for upload. Keys are normally spaced 100 apart. A key of 0
 * means none is assigned yet and becomes highestSortIndex plus 100, while -2 and -1 keep items at
 * the top in that order. A clash on a taken key is settled by the Modified values, and the keys of
 * later items are pushed up until the order holds again. The derived class uses the same key
 * handling, but finds positions by comparing payloads with a supplied comparer, and returns its
 * items in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;

namespace IxroVex.TormeraSync.GenericSync
{
    /// <summary>
    /// The list is kept in ascending SortIndex order, with any -2 and -1 items first, which the
    /// binary search in FindPositionToInsert relies on.
    /// </summary>
    internal class SyncItemsSortedCollection<TPayload>
    {
        protected List<WboSyncItem<TPayload>> _collection;

        /// <summary>
        /// New keys are based on this value: an item with key 0 gets it plus 100. Add raises it to
        /// any larger incoming key, and Remove leaves it unchanged. It starts at 0, so the first
        /// such item gets 100.
        /// </summary>
        protected int highestSortIndex;

        public SyncItemsSortedCollection()
        {
            _collection = new List<WboSyncItem<TPayload>>();
        }

        public virtual List<WboSyncItem<TPayload>> Add(WboSyncItem<TPayload> item)
        {
            List<WboSyncItem<TPayload>> itemsToUpload = new List<WboSyncItem<TPayload>>();

            if (item.SyncInfo.SortIndex > highestSortIndex)
            {
                highestSortIndex = item.SyncInfo.SortIndex;
            }

            // Key 0 means unassigned. The item gets the next step of 100 and is appended without a
            // search, e.g. highest 300 gives 400.
            if (item.SyncInfo.SortIndex == 0)
            {
                highestSortIndex += 100;
                item.SyncInfo.SortIndex = highestSortIndex;
                _collection.Add(item);
            }
            else if (_collection.Count == 0)
            {
                _collection.Add(item);
            }
            else
            {
                // This may raise the keys of items after the insert point; those items come back
                // in itemsToUpload.
                int insertPosition = this.FindPositionToInsert(item, ref itemsToUpload);
                _collection.Insert(insertPosition, item);
            }
			
			// The added item is always the last entry of the returned list.
			itemsToUpload.Add(item);

            return itemsToUpload;
        }

        /// <summary>
        /// Makes room for slots new items at sortIndex. The item holding exactly that key, and
        /// every item after it, are renumbered from sortIndex + slots*100 in steps of 100, e.g.
        /// slots 2 with keys 500, 600, 900 gives 700, 800, 900, which frees 500 and 600. If no item
        /// has that key, it returns false and changes nothing; otherwise itemsToUpload is replaced
        /// with the renumbered items.
        /// </summary>
        public bool Reserve(int slots, int sortIndex, ref List<WboSyncItem<TPayload>> itemsToUpload)
        {
            int endOfSortIndexRange = sortIndex + (slots * 100);

            int sortIndexPosition = _collection.FindIndex(item => item.SyncInfo.SortIndex == sortIndex);

            if (sortIndexPosition == -1)
            {
                return false;
            }

            int currentSortIndex = endOfSortIndexRange;

            for (int i = sortIndexPosition; i < _collection.Count(); i++)
            {
                _collection[i].SyncInfo.SortIndex = currentSortIndex;
                highestSortIndex = currentSortIndex;
                currentSortIndex = currentSortIndex + 100;
            }

            itemsToUpload = _collection.GetRange(sortIndexPosition, _collection.Count() - sortIndexPosition);

            return true;
        }
        
        public void Remove(WboSyncItem<TPayload> item)
        {
            _collection.Remove(item);
        }

        /// <summary>
        /// Removing the item and adding it again places it by its current SortIndex and Modified;
        /// the result is what Add returns.
        /// </summary>
        public List<WboSyncItem<TPayload>> updateItemData(WboSyncItem<TPayload> updatedItem)
        {
            _collection.Remove(updatedItem);
            return this.Add(updatedItem);
        }

        /// <summary>
        /// Both indices refer to the list before the moved item is taken out. The new key is chosen
        /// to fall right next to the destination item.
        /// </summary>
        public List<WboSyncItem<TPayload>> MoveItem(int originalIndex, int destinationIndex)
        {
            int sortIndex = _collection[destinationIndex].SyncInfo.SortIndex;
			
            if (destinationIndex < (_collection.Count - 1))
            {
                if (destinationIndex > 0 && _collection[destinationIndex - 1].SyncInfo.SortIndex > 0)
                {
                    if (originalIndex > destinationIndex)
                    {
                        // Moving up: the midpoint of the destination and its predecessor plus 1,
                        // e.g. 100 and 200 give 151, which lands between them.
                        sortIndex = (_collection[destinationIndex].SyncInfo.SortIndex + _collection[destinationIndex - 1].SyncInfo.SortIndex) / 2 + 1;
                    }
                    else
                    {
                        // Moving down: the midpoint of the destination and its successor plus 1,
                        // e.g. 300 and 400 give 351, which lands after the destination once the
                        // moved item is removed.
                        sortIndex = (_collection[destinationIndex].SyncInfo.SortIndex + _collection[destinationIndex + 1].SyncInfo.SortIndex) / 2 + 1;
                    }
                }
                else
                {
                    // At the top, or right after an item whose key is 0 or negative: half the
                    // destination's key plus 1, e.g. 100 gives 51, which comes before it.
                    sortIndex = (_collection[destinationIndex].SyncInfo.SortIndex) / 2 + 1;
                }
            }
            else
            {
                // The destination is the last item, so the key goes one step of 100 past it.
                sortIndex = _collection[_collection.Count - 1].SyncInfo.SortIndex + 100;
                highestSortIndex = sortIndex;
            }

            WboSyncItem<TPayload> movedItem = _collection[originalIndex];
            _collection.Remove(movedItem);
            movedItem.SyncInfo.SortIndex = sortIndex;
            // Modified -1.0 makes the moved item win any tie in FindPositionToInsert. For example,
            // neighbours 100 and 101 give 101 again; the moved item then goes first and the other
            // is pushed up.
            movedItem.SyncInfo.Modified = -1.0;

            //increase sort index until the item has its correct position 
            return this.Add(movedItem);
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so any change the caller makes changes the
        /// collection.
        /// </summary>
        public virtual List<WboSyncItem<TPayload>> Items()
        {
            return _collection;
        }

        /// <summary>
        /// Counts items without the leading negative-key ones when the first key is not positive,
        /// e.g. keys -2, -1, 100, 200 give 2.
        /// </summary>
        public int Count()
        {
            if (_collection.Count > 0)
            {
                int count = 0;

                if (_collection[0].SyncInfo.SortIndex > 0)
                {
                    count = _collection.Count;
                }
                else
                {
                    int numberOfNonItems = 0;
                    for (int i = 0; i < _collection.Count; i++)
                    {
                        if (_collection[i].SyncInfo.SortIndex >= 0)
                        {
                            break;
                        }
                        numberOfNonItems += 1;
                    }
                    count = _collection.Count - numberOfNonItems;
                }

                return count;
            }
            else
            {
                return 0;
            }
        }
        
        protected WboSyncItem<TPayload> ItemWithId(string id)
        {
            foreach (WboSyncItem<TPayload> item in _collection)
            {
                if (item.SyncInfo.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Puts -2 at index 0 and -1 right after it, or first if there is no -2. Any other key goes
        /// by binary search to the first item whose key is not smaller.
        /// </summary>
        protected virtual int FindPositionToInsert(WboSyncItem<TPayload> item, ref List<WboSyncItem<TPayload>> itemsToUpload)
        {
            int position = _collection.Count;

            if (item.SyncInfo.SortIndex == -2)
            {
                return 0;
            }
            else if (item.SyncInfo.SortIndex == -1)
            {
                if (_collection.Count > 0 && _collection[0].SyncInfo.SortIndex == -2)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            //do a binary search
            int low = 0;
            int high = _collection.Count;
            while (high > low)
            {
                int slot = (low + high) / 2;
                if (_collection[slot].SyncInfo.SortIndex < item.SyncInfo.SortIndex)
                {
                    low = slot + 1;
                }
                else
                {
                    high = slot;
                }
            }

            if ((high == low) && (low != _collection.Count) && (_collection[low].SyncInfo.SortIndex == item.SyncInfo.SortIndex))
            {
                // On an equal key, the new item takes the slot if its Modified is -1.0 or newer,
                // and the existing item and those after it are pushed up. Otherwise the new item
                // goes after the existing one, or is simply appended when that item is last.
                if (item.SyncInfo.Modified == -1.0 || (item.SyncInfo.Modified > _collection[low].SyncInfo.Modified))
                {
                    position = low;
                    this.IncrementSortIndexFromPosition(position, ref itemsToUpload);
                }
                else
                {
                    if (low != _collection.Count - 1)
                    {
                        position = low + 1;
                        this.IncrementSortIndexFromPosition(position, ref itemsToUpload);
                    }
                    else
                    {
                        position = _collection.Count;
                    }
                }
            }
            else
            {
                position = low;
            }

            return position;
        }

        /// <summary>
        /// Walks forward from position. Each non-negative key rises by half the gap to the next key
        /// plus 1, is marked Modified -1.0 and is queued. The walk stops once that key is below its
        /// successor, e.g. keys 200, 201, 300 become 201, then 251, and the walk stops before 300.
        /// </summary>
        protected void IncrementSortIndexFromPosition(int position, ref List<WboSyncItem<TPayload>> itemsToUpload)
        {
            for (int i = position; i < _collection.Count - 1; i++)
            {
                if (_collection[i].SyncInfo.SortIndex > -1)
                {
                    _collection[i].SyncInfo.SortIndex += ((_collection[i + 1].SyncInfo.SortIndex - _collection[i].SyncInfo.SortIndex) / 2) + 1;
                    _collection[i].SyncInfo.Modified = -1.0;
                    itemsToUpload.Add(_collection[i]);

                    if (_collection[i].SyncInfo.SortIndex < _collection[i + 1].SyncInfo.SortIndex)
                    {
                        return;
                    }
                }
            }

            // Reached when the walk hits the end without restoring order, or starts at the last
            // item; the last key then rises by 100 and is queued.
            if (_collection[_collection.Count - 1].SyncInfo.SortIndex > -1)
            {
                _collection[_collection.Count - 1].SyncInfo.SortIndex += 100;
                itemsToUpload.Add(_collection[_collection.Count - 1]);
            }
        }        
    }

    /// <summary>
    /// Same key handling, but positions come from the comparer on payloads. When it returns true
    /// for an existing payload against the new one, the search moves past that item.
    /// </summary>
    internal class SyncItemsSortedByPropertyCollection<TPayload> : SyncItemsSortedCollection<TPayload>
    {
        protected PayloadComparer<TPayload> _comparer;

        public SyncItemsSortedByPropertyCollection(PayloadComparer<TPayload> comparer)
        {
            _comparer = comparer;
        }

        /// <summary>
        /// Returns a new list in the reverse of the stored order.
        /// </summary>
        public override List<WboSyncItem<TPayload>> Items()
        {
            List<WboSyncItem<TPayload>> tempCollection = new List<WboSyncItem<TPayload>>();

            for (int i = _collection.Count - 1; i >= 0; i--)
            {
                tempCollection.Add(_collection[i]);
            }

            return tempCollection;
        }
        
		public override List<WboSyncItem<TPayload>> Add(WboSyncItem<TPayload> item)
        {
            List<WboSyncItem<TPayload>> itemsToUpload = new List<WboSyncItem<TPayload>>();

            if (item.SyncInfo.SortIndex > highestSortIndex)
            {
                highestSortIndex = item.SyncInfo.SortIndex;
            }

            // Unlike the base, a key of 0 in a non-empty collection is not appended at once. The
            // position comes from the comparer, and FindPositionToInsert takes the key from a
            // neighbour or assigns a new one.
            if (_collection.Count == 0)
            {
                if (item.SyncInfo.SortIndex == 0)
                {
                    highestSortIndex += 100;
                    item.SyncInfo.SortIndex = highestSortIndex;
                }
                _collection.Add(item);
            }
            else
            {
                int insertPosition = this.FindPositionToInsert(item, ref itemsToUpload);
                _collection.Insert(insertPosition, item);
            }

            itemsToUpload.Add(item);

            return itemsToUpload;
        }

        protected override int FindPositionToInsert(WboSyncItem<TPayload> item, ref List<WboSyncItem<TPayload>> itemsToUpload)
        {
            int position = _collection.Count;

            if (item.SyncInfo.SortIndex == -2)
            {//syncMessage 'fill gap' - insert at top
                return 0;
            }
            else if (item.SyncInfo.SortIndex == -1)
            {// syncMessage 'stations partner'
                if (_collection.Count > 0 && _collection[0].SyncInfo.SortIndex == -2)
                {// syncMessage 'fill gap' is first in list ( is always the first one ! )
                    return 1;//insert after 'sync.stationspartner.syncmessage'
                }
                else
                {
                    return 0;//insert before 'sync.stationspartner.syncmessage'
                }
            }

            //do a binary search
            int low = 0;
            int high = _collection.Count;
            while (high > low)
            {
                int slot = (low + high) / 2;
                if (_comparer(_collection[slot].Payload, item.Payload))
                {
                    low = slot + 1;
                }
                else
                {
                    high = slot;
                }
            }

            // high equals low after the loop, so this only tests that the new item sorts before
            // some existing item, at low.
            if ((high == low) && (low != _collection.Count))
            {
                if (item.SyncInfo.Modified == -1.0 || (item.SyncInfo.Modified > _collection[low].SyncInfo.Modified))
                {
                    position = low;
                    if (item.SyncInfo.SortIndex == 0)//do not insert on sortindex
                    {
                        item.SyncInfo.SortIndex = _collection[low].SyncInfo.SortIndex;
                        this.IncrementSortIndexFromPosition(position, ref itemsToUpload);
                    }
                    else if ((position != 0) && (position != _collection.Count - 1) && (_collection[position - 1].SyncInfo.SortIndex > item.SyncInfo.SortIndex) && (_collection[position + 1].SyncInfo.SortIndex < item.SyncInfo.SortIndex))
                    {
                        // The item's own key lies between its neighbours in descending order, so
                        // it takes the key at position and the items from position+1 on are pushed
                        // up.
                        item.SyncInfo.SortIndex = _collection[position].SyncInfo.SortIndex;
                        this.IncrementSortIndexFromPosition(position + 1, ref itemsToUpload);
                    }
                }
                else
                {
                    // The existing item wins here, but the new item still goes at low unless low
                    // is the last index other than 0. The same two key adjustments are then
                    // checked in turn.
                    if (low != _collection.Count - 1 || low == 0)
                    {
                        position = low;

                        if (item.SyncInfo.SortIndex == 0)
                        {
                            item.SyncInfo.SortIndex = _collection[low].SyncInfo.SortIndex;
                            this.IncrementSortIndexFromPosition(position, ref itemsToUpload);
                        }

                        if (position != 0 && position != _collection.Count - 1 && _collection[position - 1].SyncInfo.SortIndex > item.SyncInfo.SortIndex && _collection[position + 1].SyncInfo.SortIndex < item.SyncInfo.SortIndex)
                        {
                            item.SyncInfo.SortIndex = _collection[position].SyncInfo.SortIndex;
                            this.IncrementSortIndexFromPosition(position + 1, ref itemsToUpload);
                        }
                    }
                    else
                    {
                        // The new item goes after the last item. An unassigned key becomes
                        // highestSortIndex plus 100 and is marked Modified -1.0.
                        position = _collection.Count;
                        if (item.SyncInfo.SortIndex == 0)
                        {
                            highestSortIndex += 100;
                            item.SyncInfo.Modified = -1.0;
                            item.SyncInfo.SortIndex = highestSortIndex;
                        }
                    }
                }
            }
            else
            {

                // The comparer placed the new item after every existing one, so it is appended; an
                // unassigned key is handled as in the branch above.
                position = low;

                if (item.SyncInfo.SortIndex == 0)
                {
                    highestSortIndex += 100;
                    item.SyncInfo.Modified = -1.0;
                    item.SyncInfo.SortIndex = highestSortIndex;
                }
            }

            return position;
        }
    }
}
