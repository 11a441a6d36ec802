/*
 * Links the Playlists and PlaylistEntries collections of the TormeraSync singleton to a UI
 * notifier. Initialize must run before the other calls: it stores the notifier, installs
 * merge-on-user-change and merge-finished callbacks on both collections, and registers as a
 * listener on both. A description and its entries are linked only by the entry's PlaylistId, which
 * holds the description's UUID. AddNew, Delete and GetTrackList all depend on that link. The
 * mergeIsAllowed field carries the decision made for Playlists over to the PlaylistEntries
 * callback.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxroVex.TormeraSync.GenericSync;
using ManagedInterfaces;
using BelsaTra.BaseServices.DebugUtils;

namespace IxroVex.TormeraSync
{
    public class PlaylistsSynchronizer : ISyncCollectionListener
    {
        private IPlaylistSynchronizerNotifier PlaylistSynchronizerNotifier;

        public void Initialize(IPlaylistSynchronizerNotifier notifier)
        {
            using (new ScopedTraceNET("PlaylistsSynchronizer.Initialize"))
            {
                PlaylistSynchronizerNotifier = notifier;

                TormeraSync.Instance().Playlists.SetMergeCollectionOnUserChangeDelegate(new MergeCollectionOnUserChangeDelegate(MergePlaylists));
                TormeraSync.Instance().PlaylistEntries.SetMergeCollectionOnUserChangeDelegate(new MergeCollectionOnUserChangeDelegate(MergePlaylistEntries));
                TormeraSync.Instance().Playlists.SetMergeCollectionFinishedDelegate(new MergeCollectionFinishedDelegate(MergePlaylistsFinished));
                TormeraSync.Instance().PlaylistEntries.SetMergeCollectionFinishedDelegate(new MergeCollectionFinishedDelegate(MergePlaylistEntriesFinished));
                TormeraSync.Instance().Playlists.AddListener(this);
                TormeraSync.Instance().PlaylistEntries.AddListener(this);
            }
        }

        /// <summary>
        /// Both collections report here, and either change refreshes the whole playlist view
        /// through the UI dispatcher.
        /// </summary>
        public void ItemListModified(ISyncCollection modifiedSyncCollection)
        {
            BelsaTra.Utils.UIDispatcher.BeginInvoke(() => RefreshPlaylists());
        }

        private void RefreshPlaylists()
        {
            PlaylistSynchronizerNotifier.playlistSynchronizerRefresh();
        }

        /// <summary>
        /// Written by MergePlaylists and only read by MergePlaylistEntries, so the entries callback
        /// repeats the last playlist decision; it is false before any merge. The login argument is
        /// ignored by both callbacks.
        /// </summary>
        private bool mergeIsAllowed = false;
        private bool MergePlaylists(bool login)
        {
            mergeIsAllowed = false;
            // Merging is allowed only while Playlists holds at least one description: with 0 lists
            // the result is false, with 3 it is true.
            if (0 < CountLists())
            {
                mergeIsAllowed = true;
            }
            return mergeIsAllowed;
        }

        private bool MergePlaylistEntries(bool login)
        {
            return mergeIsAllowed;
        }

        private void MergePlaylistsFinished()
        {
        }

        /// <summary>
        /// Account-changed is raised only when the entries merge finishes; the playlists merge
        /// callback does nothing.
        /// </summary>
        private void MergePlaylistEntriesFinished()
        {
            PlaylistSynchronizerNotifier.playlistSynchronizerAccountChanged();
        }

        public string AddNew(string newName, List<PlaylistEntry> trackList)
        {
            PlaylistDescription newPlaylist = new PlaylistDescription();
            newPlaylist.Name = newName;
            // The description is added before its UUID is read, and the entries are stamped with
            // that UUID before they are added, so they land in the new playlist.
            TormeraSync.Instance().Playlists.Add(newPlaylist);

            string uuid = newPlaylist.GetUUID();

            // Changes the caller's entry objects in place.
            foreach (PlaylistEntry entry in trackList)
            {
                entry.PlaylistId = uuid;
            }
            TormeraSync.Instance().PlaylistEntries.Add(trackList);

            return uuid;
        }

        public void Rename(string uuid, string newName)
        {
            // A linear search by UUID; an unknown uuid changes nothing, and break stops after the
            // first match.
            IEnumerable<PlaylistDescription> playlists = TormeraSync.Instance().Playlists.ItemsFromList(string.Empty);
            foreach (PlaylistDescription description in playlists)
            {
                if (description.GetUUID() == uuid)
                {
                    description.Name = newName;
                    // Setting Name only changes the object; Modified hands it back to the
                    // collection.
                    TormeraSync.Instance().Playlists.Modified(description);
                    break;
                }
            }
        }

        public void Delete(string uuid)
        {

            IEnumerable<PlaylistDescription> playlists = TormeraSync.Instance().Playlists.ItemsFromList(string.Empty);
            foreach (PlaylistDescription description in playlists)
            {
                if (description.GetUUID() == uuid)
                {
                    TormeraSync.Instance().Playlists.Remove(description);
                    // Entries are found by the deleted playlist's uuid, so every entry that
                    // pointed at the removed description is removed with it.
                    IEnumerable<PlaylistEntry> trackList = TormeraSync.Instance().PlaylistEntries.ItemsFromList(uuid);
                    TormeraSync.Instance().PlaylistEntries.Remove(trackList);
                    break;
                }
            }
        }

        public IEnumerable<PlaylistDescription> Refresh()
        {
            return TormeraSync.Instance().Playlists.ItemsFromList(string.Empty);
        }

        /// <summary>
        /// Counts by walking the whole enumeration, so the cost grows with the number of playlists.
        /// </summary>
        public int CountLists()
        {
            int count = 0;
            IEnumerable<PlaylistDescription> playlists = TormeraSync.Instance().Playlists.ItemsFromList(string.Empty);
            foreach (PlaylistDescription current in playlists)
            {
                count++;
            }
            return count;
        }

        public IEnumerable<PlaylistEntry> GetTrackList(string uuid)
        {
            return TormeraSync.Instance().PlaylistEntries.ItemsFromList(uuid);
        }

        public void InsertTracks(IEnumerable<PlaylistEntry> trackList, int position)
        {
            // The position is passed through unchanged; its meaning is set by the collection's
            // Insert.
            TormeraSync.Instance().PlaylistEntries.Insert(trackList, position);
        }

        public void AppendTracks(IEnumerable<PlaylistEntry> trackList)
        {
            TormeraSync.Instance().PlaylistEntries.Add(trackList);
        }

        public void RemoveTracks(IEnumerable<PlaylistEntry> trackList)
        {
            TormeraSync.Instance().PlaylistEntries.Remove(trackList);
        }

        public void SaveModifiedTracks(IEnumerable<PlaylistEntry> trackList)
        {
            TormeraSync.Instance().PlaylistEntries.Modified(trackList);
        }
    }
}
