using System.Collections;
using System.Windows.Media.Animation;
using ManagedInterfaces;

namespace MOP
{
	///<summary>
	///	Description for UVListViewModel.
	///</summary>
	public class UVListViewModel : BindableObject
	{
        /// <summary>
        /// Assigned only in the constructor, with no setter, so the view type stays fixed for each
        /// instance.
        /// </summary>
        private EMoView viewType;

        // ---------------------------- Object properties ---------------------

        private UVItemListViewModel items = new UVItemListViewModel();
        /// <summary>
        /// The items in this list
        /// </summary>
        public UVItemListViewModel Items
        {
            get { return items; }
            // The string passed to SetAndNotify must match the property name and change with any
            // rename.
            set { SetAndNotify(ref items, value, "Items"); }
        }

		// selected items
		private IList selectedItems = new UVItemListViewModel();
		public IList SelectedItems
		{
			get { return selectedItems; }
			set { SetAndNotify(ref selectedItems, value, "SelectedItems"); }
		}

        // for saving/restoring the scroll position
        private UVItemViewModel firstVisibleItem;
        /// <summary>
        /// Null until a scroll position is saved.
        /// </summary>
        public UVItemViewModel FirstVisibleItem
        {
            set { SetAndNotify(ref firstVisibleItem, value, "FirstVisibleItem"); }
            get { return firstVisibleItem; }
        }

        private bool hasCheckBoxes;
        public bool HasCheckBoxes
        {
            get { return hasCheckBoxes; }
            set { SetAndNotify(ref hasCheckBoxes, value, "HasCheckBoxes"); }
        }

        /// <summary>
        /// Which contained view type is this? (for specific behavior per tab)
        /// </summary>
        public EMoView ViewType
        {
            get { return viewType; }
        }

        public UVListViewModel(EMoView viewType)
        {
            this.viewType = viewType;
        }
	}
}
