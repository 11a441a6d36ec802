/*
 * Bindable state for the current playlist view. It holds the displayed items and the selection,
 * the playlist's type, name and sort, and the enable flags and tooltip texts for sorting,
 * filtering, editing, deleting and appending. Nearly every setter compares with the stored value
 * and calls Notify with the property's own name only when the value changes, so repeating an
 * assignment raises nothing. ItemsList notifies on every assignment, SelectedItems and
 * PlaylistBehaviourNative never notify, and ExistChangedTags goes through SetAndNotify. The class
 * only stores values; it computes nothing from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GlobalPlayer;
using ManagedInterfaces;

namespace MOP
{
    public class CurrentPlaylistDataModel : BindableObject
    {

        /// <summary>
        /// All defaults come from the field initializers; the constructor adds nothing.
        /// </summary>
        public CurrentPlaylistDataModel()
        {
        }

        #region Items List

        /// <summary>
        /// Starts as an empty collection; its element type is Object, so it accepts items of any
        /// type.
        /// </summary>
        private ObservableCollection<Object> itemsList = new ObservableCollection<Object>();
        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public IMiniPlayerGUIList MiniPlayerGUIList { get; set; }
        /// <summary>
        /// Starts at -1 until a position is assigned.
        /// </summary>
        private Int32 firstSelectedPosition = -1;
        /// <summary>
        /// A plain List, so adding or removing selected items raises no change events.
        /// </summary>
        private List<MiniPlayerItem> selectedItems = new List<MiniPlayerItem>();
        /// <summary>
        /// Public field defaulting to IntPtr.Zero; as a field it raises no notification when
        /// changed.
        /// </summary>
        public System.IntPtr PlaylistBehaviourNative = System.IntPtr.Zero;

        public ObservableCollection<Object> ItemsList
        {
            get { return this.itemsList; }
            set
            {
                // Unlike the other setters here, assigning the same collection again still
                // notifies.
                this.itemsList = value;
                Notify("ItemsList");
            }
        }
        public Int32 FirstSelectedPosition
        {
            get { return firstSelectedPosition; }
            // Same change-only pattern as the longer setters, written on one line.
            set { if (firstSelectedPosition != value) { firstSelectedPosition = value; Notify("FirstSelectedPosition"); } }
        }
        public List<MiniPlayerItem> SelectedItems
        {
            get { return this.selectedItems; }
            // Replaces the list without any notification.
            set { this.selectedItems = value; }
        }

        #endregion
        #region Playlist info

        #region data

        private string emptyListText;            
        private PlaylistItemTypes currentPlaylistType;
        private string currentPlaylistName;

        private bool isSortPlaylistEnabled;
        /// <summary>
        /// The sort order starts as time descending.
        /// </summary>
        private PlaylistSort currentSort = PlaylistSort.SortByTimeDesc;
        /// <summary>
        /// Edit tools start enabled, and appending starts at the bottom (see isAppendToBottom
        /// below); the other flags start false and the strings null.
        /// </summary>
        private bool isEditToolsEnabled = true;
        private bool isFilterEnabled;
        private string filterText;
        private bool isFilterByArtistEnabled;
        private string filterByArtistButtonTooltip;

        /// <summary>
        /// Protected so subclasses can set it directly, which skips the notification the property
        /// setter raises.
        /// </summary>
        protected bool existChangedTags = false;

        private bool isDeleteEnabled;
        private bool isRemoveFromPlaylistEnabled;
        private bool isAppendToPlaylistEnabled;
        private string appendToPlaylisttButtonTooltip;
        private bool isAppendToBottom = true;
        #endregion

        #region props

        public string EmptyListText
        {
            get
            {
                return this.emptyListText;
            }
            set
            {
                // Strings compare by value here, so assigning equal text notifies nothing, while a
                // change between null and any text does notify.
                if (emptyListText != value)
                {
                    emptyListText = value;
                    Notify("EmptyListText");
                }
            }
        }

        public PlaylistItemTypes CurrentPlaylistType
        {
            get { return currentPlaylistType; }
            // Enum values compare directly, so only a different playlist type notifies.
            set { if (currentPlaylistType != value) { currentPlaylistType = value; Notify("CurrentPlaylistType"); } }
        }

        public string CurrentPlaylistName
        {
            get
            {
                return currentPlaylistName;
            }
            set
            {
                if (currentPlaylistName != value)
                {
                    currentPlaylistName = value;
                    Notify("CurrentPlaylistName");
                }
            }
        }

        public bool IsSortPlaylistEnabled
        {
            get
            {
                return this.isSortPlaylistEnabled;
            }
            set
            {
                if (this.isSortPlaylistEnabled != value)
                {
                    this.isSortPlaylistEnabled = value;
                    Notify("IsSortPlaylistEnabled");
                }
            }
        }

        public PlaylistSort CurrentSort
        {
            get
            {
                return this.currentSort;
            }
            set
            {
                if (this.currentSort != value)
                {
                    this.currentSort = value;
                    // Readers see the new sort order here; nothing in this class reorders
                    // ItemsList.
                    Notify("CurrentSort");
                }
            }
        }

        public bool IsEditToolsEnabled
        {
            get
            {
                return this.isEditToolsEnabled;
            }
            set
            {
                if (this.isEditToolsEnabled != value)
                {
                    this.isEditToolsEnabled = value;
                    Notify("IsEditToolsEnabled");
                }
            }
        }

        public bool IsFilterEnabled
        {
            get
            {
                return this.isFilterEnabled;
            }
            set
            {
                if (this.isFilterEnabled != value)
                {
                    this.isFilterEnabled = value;
                    Notify("IsFilterEnabled");
                }
            }
        }

        public string FilterText
        {
            get
            {
                return this.filterText;
            }
            set
            {
                // Filtering is only stored text; nothing here applies it to ItemsList.
                if (this.filterText != value)
                {
                    this.filterText = value;
                    Notify("FilterText");
                }
            }
        }

        public bool IsFilterByArtistEnabled
        {
            get
            {
                return this.isFilterByArtistEnabled;
            }
            set
            {
                if (this.isFilterByArtistEnabled != value)
                {
                    this.isFilterByArtistEnabled = value;
                    Notify("IsFilterByArtistEnabled");
                }
            }
        }

        public string FilterByArtistButtonTooltip
        {
            get
            {
                return this.filterByArtistButtonTooltip;
            }
            set
            {
                if (this.filterByArtistButtonTooltip != value)
                {
                    this.filterByArtistButtonTooltip = value;
                    Notify("FilterByArtistButtonTooltip");
                }
            }
        }

        public bool ExistChangedTags
        {
            get
            {
                return this.existChangedTags;
            }
            set
            {
                // SetAndNotify is inherited from BindableObject; this setter uses it instead of
                // the explicit compare-then-Notify form of its neighbours.
                SetAndNotify(ref this.existChangedTags, value, "ExistChangedTags");
            }
        }
        public bool IsDeleteEnabled
        {
            get
            {
                return this.isDeleteEnabled;
            }
            set
            {
                if (this.isDeleteEnabled != value)
                {
                    this.isDeleteEnabled = value;
                    Notify("IsDeleteEnabled");
                }
            }
        }

        public bool IsRemoveFromPlaylistEnabled
        {
            get
            {
                return this.isRemoveFromPlaylistEnabled;
            }
            set
            {
                if (this.isRemoveFromPlaylistEnabled != value)
                {
                    this.isRemoveFromPlaylistEnabled = value;
                    Notify("IsRemoveFromPlaylistEnabled");
                }
            }
        }

        public bool IsAppendToPlaylistEnabled
        {
            get
            {
                return this.isAppendToPlaylistEnabled;
            }
            set
            {
                if (this.isAppendToPlaylistEnabled != value)
                {
                    this.isAppendToPlaylistEnabled = value;
                    Notify("IsAppendToPlaylistEnabled");
                }
            }
        }

        public string AppendToPlaylisttButtonTooltip
        {
            get
            {
                return this.appendToPlaylisttButtonTooltip;
            }
            set
            {
                if (this.appendToPlaylisttButtonTooltip != value)
                {
                    this.appendToPlaylisttButtonTooltip = value;
                    // The property name and the Notify string both carry the doubled t; keep the
                    // two in step when renaming.
                    Notify("AppendToPlaylisttButtonTooltip");
                }
            }
        }

        public bool IsAppendToBottom
        {
            get
            {
                return this.isAppendToBottom;
            }
            set
            {
                if (this.isAppendToBottom != value)
                {
                    this.isAppendToBottom = value;
                    Notify("IsAppendToBottom");
                }
            }
        }

        #endregion

        #endregion

        private bool playlistViewCtrl_IsAutomaticOn;
        /// <summary>
        /// Kept apart from PlaylistViewCtrl_IsAutomaticEnabled below, so the on state and the
        /// enabled state can differ; both start false.
        /// </summary>
        public bool PlaylistViewCtrl_IsAutomaticOn
        {
            get
            {
                return this.playlistViewCtrl_IsAutomaticOn;
            }
            set
            {
                if (this.playlistViewCtrl_IsAutomaticOn != value)
                {
                    this.playlistViewCtrl_IsAutomaticOn = value;
                    Notify("PlaylistViewCtrl_IsAutomaticOn");
                }
            }
        }
        private bool playlistViewCtrl_IsAutomaticEnabled;
        public bool PlaylistViewCtrl_IsAutomaticEnabled
        {
            get
            {
                return this.playlistViewCtrl_IsAutomaticEnabled;
            }
            set
            {
                if (this.playlistViewCtrl_IsAutomaticEnabled != value)
                {
                    this.playlistViewCtrl_IsAutomaticEnabled = value;
                    Notify("PlaylistViewCtrl_IsAutomaticEnabled");
                }
            }
        }

        /// <summary>
        /// Protected field behind a virtual property: a subclass can override the property, or set
        /// the field directly without notifying.
        /// </summary>
        protected bool hasCheckBoxes = false;
        public virtual bool HasCheckBoxes
        {
            get
            {
                return hasCheckBoxes;
            }
            set
            {
                if (hasCheckBoxes != value)
                {
                    hasCheckBoxes = value;
                    Notify("HasCheckBoxes");
                }
            }
        }
        /// <summary>
        /// Drops default to AddCopy; like HasCheckBoxes, the property is virtual and the field
        /// protected.
        /// </summary>
        protected DropTypes dropType = DropTypes.AddCopy;
        public virtual DropTypes DropType
        {
            get
            {
                return dropType;
            }
            set
            {
                if (dropType != value)
                {
                    dropType = value;
                    Notify("DropType");
                }
            }
        }
    }
}
