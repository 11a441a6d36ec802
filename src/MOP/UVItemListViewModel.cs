/*
 * Wraps UVItem trees in view models for hierarchical list display. Each UVItemViewModel builds its
 * own UVItemListViewModel from the item's children, so constructing the top list builds the whole
 * tree recursively, and each list remembers the view model its entries belong under. create fills
 * a list and numbers its rows for alternating colours, while update walks the tree calling
 * UVItem.update on every item.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using ManagedInterfaces;

namespace MOP
{
    public class UVItemViewModel : SolneTor.ItemDisplayData
    {
        protected UVItemListViewModel parentList;
        protected UVItem item;
        protected UVItemViewModel parent;
        protected UVItemListViewModel children;
        protected bool isExpanded = false;
        protected int alternationIndex = 0;
        private bool? isChecked = false;
        public bool? IsChecked
        { get { return isChecked; } set { SetAndNotify<bool?>(ref isChecked, value, "IsChecked"); } }
        // ---------------------------------------------------------------------
        public UVItemViewModel(UVItem item, UVItemViewModel parent, UVItemListViewModel parentList)
        {
            this.item = item;
            this.parent = parent;
            this.parentList = parentList;

            children = new UVItemListViewModel(item.Children, this);

            IsEditable = true;
            IsPlayable = item.IsPlayable;
            ActionsExecutor = SolneTor.ItemDisplayData.MOP_ItemDisplayActionsExecutor;

            // These flags are derived once from the item at construction: the four video types
            // turn on hasVideoContent, and Reviewed quality sets isReviewed. Later changes to the
            // item don't recompute them.
            switch (item.Type)
            {
                case ItemTypes.VideoMusicFile:
                case ItemTypes.VideoSearchResult:
                case ItemTypes.VideoDownloading:
                case ItemTypes.SourceCaptureVideo:
                    hasVideoContent = true;
                    break;
                default:
                    break;
            }

            isEditInDialogEnabled = MiniPlayerBaseItem.TypeAllowsEditInDialog(item.Type);

            isReviewed = item.Quality == QualityTypes.Reviewed;

            this.update();
        }

        // ---------------------------------------------------------------------
        public UVItem Item
        { get { return item; } }
        // ---------------------------------------------------------------------
        public UVItemViewModel Parent
        { get { return parent; } }

        // ---------------------------------------------------------------------
        public UVItemListViewModel Children
        { get { return children; } }
        // ---------------------------------------------------------------------
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    Notify("IsExpanded");
                    // Reassigning the same 0 or 1 value re-raises AlternationIndex, so row styling
                    // refreshes after an expand or collapse.
                    AlternationIndex = alternationIndex;

                    // Expanding propagates upward through each parent, so showing a nested row
                    // opens every ancestor; collapsing does not propagate.
                    if (isExpanded && parent != null)
                        parent.IsExpanded = true;
                }
            }
        }

        public int AlternationIndex
        { get { return alternationIndex; } set { alternationIndex = value % 2; Notify("AlternationIndex"); } }

        public void update()
        {
            item.update();
        }

        public override string Headline
        {
            get { return Item.Text; }
            // The setter ignores the value; both names always read the underlying item's Text.
            set { }
        }

        public override string PlayerDisplayName
        {
            get { return Item.Text; }
            set { }
        }
    }

    public class UVItemListViewModel : ObservableCollection<UVItemViewModel>
    {
        private UVItemViewModel parent;

        public UVItemListViewModel() { }

        public UVItemListViewModel(UVItemList uvItems, UVItemViewModel parent)
        {
            create(uvItems, parent);
        }
        public void create(UVItemList uvItems, UVItemViewModel parent)
        {
            this.parent = parent;
            // Existing entries are dropped before rebuilding, so calling create again replaces the
            // whole list.
            this.Clear();
            foreach (UVItem uvItem in uvItems)
            { add(uvItem); }
            updateAlternationIndex();
        }
        public UVItemViewModel insert(int idx, UVItem uvItem)
        {
            // New entries get the list's owning view model as their parent. insert and add don't
            // renumber AlternationIndex; only create does.
            UVItemViewModel vm = new UVItemViewModel(uvItem, parent, this);
            Insert(idx, vm);
            return vm;
        }
        public UVItemViewModel add(UVItem uvItem)
        {
            return insert(this.Count, uvItem);
        }
        public UVItemViewModel insert(UVItem uvItem, UVItemViewModel prevVM)
        {
            // Places the item right after prevVM, so prevVM at index 2 gives index 3; a null or
            // absent prevVM appends the item at the end.
            int idx = -1;
            if (prevVM != null)
            {
                idx = this.IndexOf(prevVM);
                if (idx != -1)
                    idx++;
            }
            if (idx == -1)
                idx = this.Count;

            return insert(idx, uvItem);
        }

        public void updateAlternationIndex()
        {
            for (int i = 0; i < this.Count; i++)
                this[i].AlternationIndex = i;
        }
        public void update()
        {
            // Depth-first: each entry updates itself, then its child list does the same
            // recursively.
            foreach (UVItemViewModel uvItemvm in this)
            {
                uvItemvm.update();
                if(uvItemvm.Children != null)
                    uvItemvm.Children.update();
            }
        }
    }
}
