/*
 * Tree view model for one view type. It holds the root item list, the selected and first visible
 * items, and display flags for checkboxes, expanders and a year column. getItemPath turns an item
 * into its index path from the root.
 */
using System;
using System.Collections.Generic;
using ManagedInterfaces;

namespace MOP
{
	public class UVTreeViewModel : BindableObject
	{
		public UVTreeViewModel(EMoView viewType)
		{
			this.viewType = viewType;
			
		}


		public EMoView ViewType { get { return viewType; } }
		EMoView viewType;

		public UVItemListViewModel Items { get { return items; } set { SetAndNotify(ref items, value, "Items"); } }
		private UVItemListViewModel items = new UVItemListViewModel();

		public UVItemViewModel SelectedItem { get { return selectedItem; }  set { SetAndNotify(ref selectedItem, value, "SelectedItem"); } }
		UVItemViewModel selectedItem;

		public UVItemViewModel FirstVisibleItem { get { return firstVisibleItem; } set { SetAndNotify(ref firstVisibleItem, value, "FirstVisibleItem"); } }
		UVItemViewModel firstVisibleItem;


		public bool HasCheckBoxes { get { return hasCheckBoxes; } set { SetAndNotify(ref hasCheckBoxes, value, "HasCheckBoxes"); } }
		bool hasCheckBoxes;

		public bool HasExpanders { get { return hasExpanders; } set { SetAndNotify(ref hasExpanders, value, "HasExpanders"); } }
		bool hasExpanders = true;


		// more columns
		public bool HasYearColumn { get { return hasYearColumn; } set { SetAndNotify(ref hasYearColumn, value, "HasYearColumn"); } }
		bool hasYearColumn;


		/// <summary>
		/// Walks up through Parent and adds each level's index at the front. For example, the third
		/// child of the first root item gives [0, 2].
		/// </summary>
		public List<int> getItemPath(UVItemViewModel item)
		{
			// Stays null when item is null or when the item itself is not found in its list.
			List<int> itemPath = null;

			for (; item != null; item = item.Parent)
			{
				// Root items have no Parent, so they are looked up in Items.
				UVItemListViewModel parent = (item.Parent != null ? item.Parent.Children : items);

				int itemPos = parent.IndexOf(item);

				// item is now child of removed item.Parent, so all other children are no longer visible
				if (itemPos == -1)
					break;

				if (itemPath == null)
					itemPath = new List<int>();
				itemPath.Insert(0, itemPos);
			}

			return itemPath;
		}
	}
}
