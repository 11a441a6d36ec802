/*
 * Connects the last-playlist collection of the TormeraSync singleton to a notifier. Initialize
 * must run first: it stores the notifier, registers the merge-finished callback and adds this
 * object as a listener. Collection changes reach the notifier through the UI dispatcher, while
 * merge completion calls the notifier directly. The remaining methods forward reads and edits to
 * the same collection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using ManagedInterfaces;
using BelsaTra.BaseServices.DebugUtils;
using IxroVex.TormeraSync.GenericSync;

namespace IxroVex.TormeraSync
{
    public class LastPlaylistSynchronizer : ISyncCollectionListener
    {
        private ILastPlaylistSynchronizerNotifier LastPlaylistSynchronizerNotifier;

        public void Initialize(ILastPlaylistSynchronizerNotifier notifier)
        {
            using (new ScopedTraceNET("LastPlaylistSynchronizer.Initialize"))
            {
                LastPlaylistSynchronizerNotifier = notifier;
                TormeraSync.Instance().LastPlaylistEntries.SetMergeCollectionFinishedDelegate(new MergeCollectionFinishedDelegate(MergeLastPlaylistFinished));
                TormeraSync.Instance().LastPlaylistEntries.AddListener(this);
            }
        }

        /// <summary>
        /// BeginInvoke queues the refresh and returns at once, so the notifier runs later on the UI
        /// thread, however often the list changes.
        /// </summary>
        public void ItemListModified(ISyncCollection modifiedSyncCollection)
        {
            BelsaTra.Utils.UIDispatcher.BeginInvoke(() => RefreshLastPlaylist());
        }

        private void RefreshLastPlaylist()
        {
            LastPlaylistSynchronizerNotifier.lastplaylistSynchronizerRefresh();
        }

        /// <summary>
        /// Not dispatched, so the account-changed notification runs on whichever thread the
        /// collection calls back on.
        /// </summary>
        private void MergeLastPlaylistFinished()
        {
            LastPlaylistSynchronizerNotifier.lastplaylistSynchronizerAccountChanged();
        }

        public IEnumerable<LastPlaylistEntry> Refresh()
        {
            // Passes an empty list id to ItemsFromList, the same call PlaylistsSynchronizer uses
            // to read all playlist descriptions.
            return TormeraSync.Instance().LastPlaylistEntries.ItemsFromList(string.Empty);
        }

        public void Add(List<LastPlaylistEntry> trackList)
        {
            TormeraSync.Instance().LastPlaylistEntries.Add(trackList);
        }

        public void Remove(List<LastPlaylistEntry> trackList)
        {
            TormeraSync.Instance().LastPlaylistEntries.Remove(trackList);
        }

        public void SaveModifiedTracks(IEnumerable<LastPlaylistEntry> trackList)
        {
            TormeraSync.Instance().LastPlaylistEntries.Modified(trackList);
        }
    }

}
