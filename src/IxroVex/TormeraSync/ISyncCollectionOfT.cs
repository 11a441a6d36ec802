/*
 * Extends the untyped sync collection with typed items kept in named lists. Callers read items
 * grouped by list name, edit single items or sequences, manage the lists themselves and reorder
 * items by index within a list. Two setters hand in callbacks: one takes a login flag and returns
 * a bool, and the other runs with no arguments.
 */
using System.Collections.Generic;

namespace IxroVex.TormeraSync
{
    /// <summary>
    /// A synchronized collection of payloads of one type, grouped in named lists.
    /// </summary>
    public interface ISyncCollection<T> : ISyncCollection
    {
        Dictionary<string, IEnumerable<T>> Items();

        IEnumerable<T> ItemsFromList(string name);

        IEnumerable<T> LastModifiedItems(int itemsCount);

        void Add(IEnumerable<T> items);

        void Add(T item);

        void Insert(IEnumerable<T> items, int index);

        void Remove(IEnumerable<T> items);

        void Remove(T item);

        void Modified(T item);

        void Modified(IEnumerable<T> items);

        void RenameList(string originalName, string newName);

        void MoveItem(int originalIndex, int finalIndex, string listName);

        void DeleteList(string listName);

        void CreateList(string listName);

        int CountItemsInList(string listName);

        void SetMergeCollectionOnUserChangeDelegate(GenericSync.MergeCollectionOnUserChangeDelegate deleg);

        void SetMergeCollectionFinishedDelegate(GenericSync.MergeCollectionFinishedDelegate deleg);
    }
}
